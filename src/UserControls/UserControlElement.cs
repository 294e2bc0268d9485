/*
 * A scrollable WinForms container that keeps a list of item-data objects, tracks which of them are
 * selected and redraws them in batches. Items report changes by passing typed NotifyUpdate
 * messages to NotifyUpdate, which routes each one to a handler that updates allItemList,
 * selectedItems and freeControlList. Redrawing is deferred: Update and Resize set needUpdate, and
 * each OnIdle pass either runs a pending Refresh, drains the queued item-control updates, or
 * raises Synchronize. The element also routes clicks on its registered context menus back to the
 * owning element or item through the menu's Tag. It also handles rubber-band selection with
 * autoscroll, type-ahead navigation by an item's first text, drag-over autoscroll, and a pending
 * "activated" item. Hosts are told about these actions through Callback with the
 * ElementCallbackArgs subclasses nested here.
 */
#nullable disable
using CutilDotNet.Util;
using CutilDotNet.Resource;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using utilUIDotNet.Elements;
using utilUIDotNet.Forms;
using utilUIDotNet.Util;

namespace utilUIDotNet.UserControls;

/// <summary>
/// Keeps this base control out of the designer toolbox; only derived elements are meant to be
/// placed on forms.
/// </summary>
[ToolboxItem(false)]
public class UserControlElement : UserControlBase
{
  /// <summary>
  /// Passed to Callback by ShowContextMenu before the menu is positioned. If Callback returns
  /// false, the menu is not shown.
  /// </summary>
  public class BeforeShowContextMenuStripEventArgs : ElementCallbackArgs
  {
    private ContextMenuStrip contextMenuStrip;

    private Point pt;

    public ContextMenuStrip ContextMenuStrip => contextMenuStrip;

    public Point Pt
    {
      get
      {
        return pt;
      }
      set
      {
        pt = value;
      }
    }

    internal BeforeShowContextMenuStripEventArgs(UserControlElement element, Point pt, ContextMenuStrip contextMenuStrip)
      : base(element)
    {
      this.contextMenuStrip = contextMenuStrip;
      this.pt = pt;
    }
  }

  /// <summary>
  /// Raised by ExecuteToolStripDropDownItem after a click on a menu owned by this element has been
  /// routed back by contextMenuStripItem_Click.
  /// </summary>
  public class ExecuteToolStripDropDownItemEventArgs : ElementCallbackArgs
  {
    private ToolStripDropDownItem toolStripDropDownItem;

    public ToolStripDropDownItem ToolStripDropDownItem => toolStripDropDownItem;

    internal ExecuteToolStripDropDownItemEventArgs(UserControlElement element, ToolStripDropDownItem toolStripDropDownItem)
      : base(element)
    {
      this.toolStripDropDownItem = toolStripDropDownItem;
    }
  }

  /// <summary>
  /// Carries a single key code for a keyboard callback.
  /// </summary>
  public class KeyDownEventArgs : ElementCallbackArgs
  {
    private Keys key;

    public Keys Key => key;

    internal KeyDownEventArgs(UserControlElement element, Keys key)
      : base(element)
    {
      this.key = key;
    }
  }

  /// <summary>
  /// Raised once, when a drag selection starts. Setting Cancel keeps startRectSelection empty, so
  /// the next left-button move asks again instead of drawing a rectangle.
  /// </summary>
  public class BeforeRectangleSelectionEventArgs : ElementCallbackArgs
  {
    private bool cancel;

    public bool Cancel
    {
      get
      {
        return cancel;
      }
      set
      {
        cancel = value;
      }
    }

    internal BeforeRectangleSelectionEventArgs(UserControlElement element)
      : base(element)
    {
      cancel = false;
    }
  }

  /// <summary>
  /// Raised by RectangleSelectionEnd. That method also runs on every mouse press, so this event can
  /// arrive without any rectangle having been drawn.
  /// </summary>
  public class RectangleSelectionEndEventArgs : ElementCallbackArgs
  {
    internal RectangleSelectionEndEventArgs(UserControlElement element)
      : base(element)
    {
    }
  }

  /// <summary>
  /// Holds the tooltip contents for one element: title, text, image handle, border flag and extra
  /// context rows. It hands them to the window returned by FormToolTip.ToolTip only when SetToolTip
  /// is called.
  /// </summary>
  public class ToolTipData
  {
    private UserControlElement elementItem;

    private string toolTipTitle;

    private string toolTipText;

    /// <summary>
    /// A native image handle; IntPtr.Zero means no image, and HasData treats it that way.
    /// </summary>
    private IntPtr toolTipImageHandler;

    private bool showToolTip;

    private bool imageBorder;

    /// <summary>
    /// Extra label/text/icon rows shown below the main text. AddContext appends to it, and
    /// ClearContext and ResetToolTip empty it.
    /// </summary>
    private List<FormToolTip.ToolTipContext> toolTipContext;

    /// <summary>
    /// Re-read from FormToolTip.ToolTip on every SetToolTip and Hide call, so it never keeps a
    /// window of its own.
    /// </summary>
    private FormToolTip toolTip;

    public string ToolTipTitle
    {
      get
      {
        return toolTipTitle;
      }
      set
      {
        toolTipTitle = value;
      }
    }

    public string ToolTipText
    {
      get
      {
        return toolTipText;
      }
      set
      {
        toolTipText = value;
      }
    }

    public IntPtr ToolTipImage
    {
      get
      {
        return toolTipImageHandler;
      }
      set
      {
        toolTipImageHandler = value;
      }
    }

    /// <summary>
    /// Passed as the last argument of FormToolTip.SetToolTip. ResetToolTip sets it back to false.
    /// </summary>
    public bool ShowToolTip
    {
      get
      {
        return showToolTip;
      }
      set
      {
        if (showToolTip != value)
        {
          showToolTip = value;
        }
      }
    }

    public bool ImageBorder
    {
      get
      {
        return imageBorder;
      }
      set
      {
        imageBorder = value;
      }
    }

    /// <summary>
    /// True when any of title, text, image or context rows is present. ShowToolTip and ImageBorder
    /// are not checked, and an empty string counts as no data, so a freshly reset instance reports
    /// false.
    /// </summary>
    public bool HasData
    {
      get
      {
        if ((toolTipTitle != null && toolTipTitle.Length > 0) || (toolTipText != null && toolTipText.Length > 0) || toolTipImageHandler != IntPtr.Zero || toolTipContext.Count > 0)
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// The context list must exist before ResetToolTip runs, because that method clears it.
    /// ResetToolTip also calls Hide, so building a ToolTipData already touches the tooltip window.
    /// </summary>
    public ToolTipData(UserControlElement elementItem)
    {
      this.elementItem = elementItem;
      toolTipContext = new List<FormToolTip.ToolTipContext>();
      ResetToolTip();
    }

    /// <summary>
    /// Returns every field to its empty state and hides the tooltip window.
    /// </summary>
    public void ResetToolTip()
    {
      showToolTip = false;
      imageBorder = false;
      toolTipTitle = "";
      toolTipText = "";
      toolTipImageHandler = IntPtr.Zero;
      toolTipContext.Clear();
      Hide();
    }

    /// <summary>
    /// The border flag is set on the window first because the SetToolTip call below takes no border
    /// argument. position is handed through unchanged, so its coordinate space is whatever
    /// FormToolTip expects.
    /// </summary>
    public void SetToolTip(Control control, Point position)
    {
      toolTip = FormToolTip.ToolTip;
      toolTip.ImageBorder = imageBorder;
      toolTip.SetToolTip(control, position, toolTipTitle, toolTipText, toolTipImageHandler, toolTipContext, showToolTip);
    }

    public void Hide()
    {
      toolTip = FormToolTip.ToolTip;
      toolTip.Hide();
    }

    public void AddContext(string label, string text, IntPtr icon)
    {
      toolTipContext.Add(new FormToolTip.ToolTipContext(label, text, icon));
    }

    /// <summary>
    /// Looks up the icon in the owning element's imageList by index and casts the result to Image.
    /// </summary>
    public void AddContext(string label, string text, int imageIndex)
    {
      toolTipContext.Add(new FormToolTip.ToolTipContext(label, text, (Image)elementItem.imageList[imageIndex]));
    }

    public void ClearContext()
    {
      toolTipContext.Clear();
    }
  }

  /// <summary>
  /// Base of the messages passed to NotifyUpdate. The sender is kept as object, and each subclass
  /// exposes it cast back to UserControlElementItemData.
  /// </summary>
  public class NotifyUpdateBase
  {
    private object sender;

    public object Sender => sender;

    public NotifyUpdateBase(object sender)
    {
      this.sender = sender;
    }
  }

  public class NotifyUpdateAdd : NotifyUpdateBase
  {
    public UserControlElementItemData ItemData => (UserControlElementItemData)base.Sender;

    public NotifyUpdateAdd(UserControlElementItemData itemData)
      : base(itemData)
    {
    }
  }

  public class NotifyUpdateRemove : NotifyUpdateBase
  {
    public UserControlElementItemData ItemData => (UserControlElementItemData)base.Sender;

    public NotifyUpdateRemove(UserControlElementItemData itemData)
      : base(itemData)
    {
    }
  }

  /// <summary>
  /// Derives from NotifyUpdateRemove, so NotifyUpdate must test for this type before
  /// NotifyUpdateRemove or it would be handled as a single removal. Items holds the entries
  /// actually removed.
  /// </summary>
  public class NotifyUpdateRemoveList : NotifyUpdateRemove
  {
    private List<UserControlElementItemData> removedItems;

    public List<UserControlElementItemData> Items => removedItems;

    public NotifyUpdateRemoveList(UserControlElementItemData itemData, List<UserControlElementItemData> removedItems)
      : base(itemData)
    {
      this.removedItems = removedItems;
    }
  }

  public class NotifyUpdateSelected : NotifyUpdateBase
  {
    public UserControlElementItemData ItemData => (UserControlElementItemData)base.Sender;

    public NotifyUpdateSelected(UserControlElementItemData itemData)
      : base(itemData)
    {
    }
  }

  public class NotifyUpdateSelectable : NotifyUpdateBase
  {
    public UserControlElementItemData ItemData => (UserControlElementItemData)base.Sender;

    public NotifyUpdateSelectable(UserControlElementItemData itemData)
      : base(itemData)
    {
    }
  }

  public class NotifyUpdateHighlighted : NotifyUpdateBase
  {
    public UserControlElementItemData ItemData => (UserControlElementItemData)base.Sender;

    public NotifyUpdateHighlighted(UserControlElementItemData itemData)
      : base(itemData)
    {
    }
  }

  /// <summary>
  /// The base NotifyUpdate has no branch for this type, so it only has an effect through an
  /// override of NotifyUpdate.
  /// </summary>
  public class NotifyUpdateItemChanged : NotifyUpdateBase
  {
    public UserControlElementItemData ItemData => (UserControlElementItemData)base.Sender;

    public NotifyUpdateItemChanged(UserControlElementItemData itemData)
      : base(itemData)
    {
    }
  }

  /// <summary>
  /// Sent by FontSizeChanged for every item. As with the other unmatched types, the base dispatch
  /// has no branch for it.
  /// </summary>
  public class NotifyUpdateResize : NotifyUpdateBase
  {
    public UserControlElementItemData ItemData => (UserControlElementItemData)base.Sender;

    public NotifyUpdateResize(UserControlElementItemData itemData)
      : base(itemData)
    {
    }
  }

  /// <summary>
  /// Asks for an item to be scrolled into view at the edge named by SetTo. It is sent by
  /// MakeVisible, RectangleSelection and OnDragEvent, but the base NotifyUpdate has no branch for
  /// it, so scrolling happens only in an override.
  /// </summary>
  public class NotifyUpdateMakeVisible : NotifyUpdateBase
  {
    private MoveItem setTo;

    public MoveItem SetTo => setTo;

    public UserControlElementItemData ItemData => (UserControlElementItemData)base.Sender;

    public NotifyUpdateMakeVisible(UserControlElementItemData itemData, MoveItem flag)
      : base(itemData)
    {
      setTo = flag;
    }
  }

  /// <summary>
  /// Raised by SynchronizeNow from idle passes, on becoming visible and at the start and end of a
  /// rectangle selection.
  /// </summary>
  public delegate void SynchronizeEventHandler();

  public delegate void UpdateSelectableEventHandler(UserControlElementItemData itemData, bool selectable);

  public delegate void UpdateSelectedEventHandler(UserControlElementItemData itemData, bool selected);

  /// <summary>
  /// Starts at -1. OnIdle compares it with TicksOfDay / 100 and raises Synchronize only when the
  /// two differ, then stores the new value.
  /// </summary>
  private long lastSynchronisationTicks;

  /// <summary>
  /// Reset to 0 by Clear; apart from that it is changed only through the Version property.
  /// </summary>
  private uint version;

  /// <summary>
  /// Kept in step with each item's Selected flag by HandleNotifyUpdateSelected, and pruned when
  /// items are removed.
  /// </summary>
  private UserControlElementItemDataSelectedCollection selectedItems;

  /// <summary>
  /// Collects removed items whose Control is not yet free, so the control stays recorded rather
  /// than being dropped with the item.
  /// </summary>
  private UserControlElementFreeControlList freeControlList;

  /// <summary>
  /// Every item added through NotifyUpdateAdd. Its iteration order decides refresh order, rectangle
  /// hits, GetItemDataAt and the fallback pass of type-ahead search.
  /// </summary>
  private UserControlElementAllItemList allItemList;

  /// <summary>
  /// While true, Update does not mark the element dirty.
  /// </summary>
  private bool updating;

  private ResourceImageList imageList;

  /// <summary>
  /// Item controls waiting for InternalUpdateControl. OnIdle drains the whole list in one pass and
  /// then clears it.
  /// </summary>
  private List<UserControlElementItem> updateItemList;

  /// <summary>
  /// Dirty flag set by Update and Resize. It is cleared in Refresh's finally block, so even a
  /// failed refresh does not leave it set.
  /// </summary>
  private bool needUpdate;

  private ToolTipData toolTipItemData;

  private bool multiSelect;

  /// <summary>
  /// Drag-selection anchor stored in scrolled-content coordinates, that is client point minus
  /// AutoScrollPosition. Point.Empty means no drag is in progress.
  /// </summary>
  private Point startRectSelection;

  /// <summary>
  /// A separate form, so its bounds are kept in screen coordinates.
  /// </summary>
  private FormSelectionRectangle rectangleSelectionControl;

  /// <summary>
  /// Items whose selection the current drag has changed. When one leaves the rectangle, the drag
  /// can undo its change.
  /// </summary>
  private List<UserControlElementItemData> rectangleSelectionList;

  /// <summary>
  /// Minimum item height derived from the font. It stays 0, and so is not applied, until the first
  /// FontChanged.
  /// </summary>
  private int proposedItemHeight;

  /// <summary>
  /// updateCount counts refreshes that actually repainted, syncCount counts BeginUpdate calls and
  /// controlCount counts IncControlCount calls; all three are only read back through properties.
  /// </summary>
  private int updateCount;

  private int syncCount;

  private int controlCount;

  /// <summary>
  /// The item scheduled for activation and the earliest time it may activate, set together by
  /// SetActivateItemData.
  /// </summary>
  private UserControlElementItemData activateItemData;

  private DateTime activateItemDateAtTime;

  /// <summary>
  /// Null whenever ContextMenuStripCount is 0; otherwise one slot per menu, and a slot may be null.
  /// </summary>
  private List<ContextMenuStrip> contextMenuStripList;

  /// <summary>
  /// Type-ahead state: whether the caller marked the next key as a fresh press, the prefix typed so
  /// far, and when the last key was handled.
  /// </summary>
  private bool navigateToIsNewChar;

  private string navigateToString;

  private DateTime navigateToLastDate;

  private IContainer components;

  public event SynchronizeEventHandler Synchronize;

  public event UpdateSelectedEventHandler UpdateSelected;

  public event UpdateSelectableEventHandler UpdateSelectable;

  /// <summary>
  /// Setting this directly skips the syncCount increment that BeginUpdate does.
  /// </summary>
  public bool Updating
  {
    get
    {
      return updating;
    }
    set
    {
      updating = value;
    }
  }

  public int UpdateCount => updateCount;

  public int SyncCount => syncCount;

  public int ControlCount => controlCount;

  public UserControlElementItemDataSelectedCollection SelectedItems => selectedItems;

  public uint Version
  {
    get
    {
      return version;
    }
    set
    {
      version = value;
    }
  }

  public UserControlElementAllItemList AllItemList => allItemList;

  internal UserControlElementFreeControlList FreeControlList => freeControlList;

  public ResourceImageList ImageList => imageList;

  public ToolTipData ToolTipItemData => toolTipItemData;

  internal List<UserControlElementItem> UpdateItemList => updateItemList;

  public bool MultiSelect
  {
    get
    {
      return multiSelect;
    }
    set
    {
      multiSelect = value;
    }
  }

  /// <summary>
  /// Values of -1 or less are ignored. Any other change builds a new Font with the same family,
  /// style and unit, for example 9 to 12 points. Assigning Font raises FontChanged, which
  /// recomputes proposedItemHeight and resizes the items.
  /// </summary>
  public float FontSize
  {
    get
    {
      return Font.Size;
    }
    set
    {
      if (!(value > -1f))
      {
        return;
      }
      if (Font == null)
      {
        Font = new Font(utilUI.Fonts.DefaultFont.FontFamily, value, utilUI.Fonts.DefaultFont.Style, utilUI.Fonts.DefaultFont.Unit);
      }
      else if (value != Font.Size)
      {
        Font = new Font(Font.FontFamily, value, Font.Style, Font.Unit);
      }
    }
  }

  public int ProposedItemHeight => proposedItemHeight;

  public bool UpdateStyle { get; set; }
  
  /// <summary>
  /// Resizes the menu list. Growing appends null slots. Shrinking removes slots from the end and
  /// detaches this element's handlers from each removed menu; for example, 3 to 1 removes index 2
  /// and then index 1. A count of 0 drops the list to null.
  /// </summary>
  public int ContextMenuStripCount
  {
    get
    {
      if (contextMenuStripList == null)
      {
        return 0;
      }
      return contextMenuStripList.Count;
    }
    set
    {
      ContextMenuStrip contextMenuStrip = null;
      if (contextMenuStripList == null && value > 0)
      {
        contextMenuStripList = new List<ContextMenuStrip>();
      }
      if (contextMenuStripList != null)
      {
        while (value > contextMenuStripList.Count)
        {
          contextMenuStripList.Add((ContextMenuStrip)null);
        }
        while (value < contextMenuStripList.Count)
        {
          contextMenuStrip = contextMenuStripList[contextMenuStripList.Count - 1];
          if (contextMenuStrip != null)
          {
            RegisterContextMenuStripItemHandler(contextMenuStrip, attach: false);
          }
          contextMenuStripList.RemoveAt(contextMenuStripList.Count - 1);
        }
        if (value == 0)
        {
          contextMenuStripList = null;
        }
      }
    }
  }

  /// <summary>
  /// Returns null when no list exists or the index is beyond its end.
  /// </summary>
  public ContextMenuStrip GetContextMenuStripItem(int index)
  {
    if (contextMenuStripList != null && contextMenuStripList.Count > index)
    {
      return contextMenuStripList[index];
    }
    return null;
  }

  /// <summary>
  /// The slot must already exist through ContextMenuStripCount, and out-of-range indexes are
  /// ignored. Setting the same menu again does nothing, so handlers are never attached twice; the
  /// old menu is detached before the new one is attached.
  /// </summary>
  public void SetContextMenuStripItem(int index, ContextMenuStrip contextMenuStripItem)
  {
    ContextMenuStrip contextMenuStrip = null;
    if (index >= 0 && index < contextMenuStripList.Count)
    {
      contextMenuStrip = contextMenuStripList[index];
      if (contextMenuStrip != contextMenuStripItem)
      {
        if (contextMenuStrip != null)
        {
          RegisterContextMenuStripItemHandler(contextMenuStrip, attach: false);
        }
        contextMenuStripList[index] = contextMenuStripItem;
        RegisterContextMenuStripItemHandler(contextMenuStripItem, attach: true);
      }
    }
  }

  /// <summary>
  /// Attaches or detaches Opened and Closed on the menu and Click on each item present now,
  /// including nested sub-items. Items added later must be registered through
  /// ContextMenuStripItemsRegisterToolStripItemClick. A null menu is a no-op.
  /// </summary>
  internal void RegisterContextMenuStripItemHandler(ContextMenuStrip contextMenuStripItem, bool attach)
  {
    if (contextMenuStripItem == null)
    {
      return;
    }
    if (attach)
    {
      contextMenuStripItem.Closed += contextMenuStripItem_Closed;
      contextMenuStripItem.Opened += contextMenuStripItem_Opened;
    }
    else
    {
      contextMenuStripItem.Closed -= contextMenuStripItem_Closed;
      contextMenuStripItem.Opened -= contextMenuStripItem_Opened;
    }
    foreach (ToolStripItem item in contextMenuStripItem.Items)
    {
      RegisterContextMenuStripItemClick(item, attach, contextMenuStripItem_Click);
    }
  }

  /// <summary>
  /// Public entry for registering or unregistering a single item, with its sub-items, against the
  /// shared click handler.
  /// </summary>
  public void ContextMenuStripItemsRegisterToolStripItemClick(ToolStripItem toolStripItem, bool register)
  {
    RegisterContextMenuStripItemClick(toolStripItem, register, contextMenuStripItem_Click);
  }

  /// <summary>
  /// Items of a ContextMenuStrip sit on a drop-down, so for every ToolStripMenuItem the recursion
  /// descends into its DropDownItems. Other item kinds only get their own Click handler.
  /// </summary>
  internal void RegisterContextMenuStripItemClick(ToolStripItem toolStripItem, bool register, EventHandler handler)
  {
    if (register)
    {
      toolStripItem.Click += handler;
    }
    else
    {
      toolStripItem.Click -= handler;
    }
    if (!toolStripItem.IsOnDropDown || !(toolStripItem is ToolStripMenuItem))
    {
      return;
    }
    foreach (ToolStripItem dropDownItem in ((ToolStripMenuItem)toolStripItem).DropDownItems)
    {
      RegisterContextMenuStripItemClick(dropDownItem, register, handler);
    }
  }

  /// <summary>
  /// Walks the OwnerItem chain to the top-level item, whose current parent is the root menu.
  /// Returns null for a null item or when that root is not a ContextMenuStrip.
  /// </summary>
  public ContextMenuStrip GetParent(ToolStripDropDownItem item)
  {
    ContextMenuStrip contextMenuStrip = null;
    if (item != null)
    {
      ToolStripItem ownerItem = item;
      while (ownerItem.OwnerItem != null)
      {
        ownerItem = ownerItem.OwnerItem;
      }
      contextMenuStrip = ownerItem.GetCurrentParent() as ContextMenuStrip;
    }
    return contextMenuStrip;
  }

  /// <summary>
  /// Copies SourceControl into Tag so the Closed and Click handlers can find the owner. When
  /// SourceControl is null, Tag keeps the owner written earlier, for example by ShowContextMenu.
  /// </summary>
  private void contextMenuStripItem_Opened(object sender, EventArgs e)
  {
    if (sender != null && sender is ContextMenuStrip)
    {
      ContextMenuStrip contextMenuStrip = (ContextMenuStrip)sender;
      if (contextMenuStrip.SourceControl != null)
      {
        contextMenuStrip.Tag = contextMenuStrip.SourceControl;
      }
    }
  }

  /// <summary>
  /// Forwards the close to ContextMenuClosed on whichever element or item the menu's Tag names.
  /// </summary>
  private void contextMenuStripItem_Closed(object sender, ToolStripDropDownClosedEventArgs e)
  {
    // The sender is the context menu that closed.
    ContextMenuStrip parent = sender as ContextMenuStrip;
    if (parent == null || parent.Tag == null)
    {
      return;
    }
    if (parent.Tag is UserControlElement)
    {
      ((UserControlElement)parent.Tag).ContextMenuClosed();
    }
    else if (parent.Tag is UserControlElementItem)
    {
      ((UserControlElementItem)parent.Tag).ContextMenuClosed();
    }
  }

  /// <summary>
  /// Only ToolStripDropDownItem senders are routed; separators and buttons stop here. The action
  /// runs only when the owner is this element, or an item whose ParentElement is this element. That
  /// way a menu registered by several elements executes a click once, on its true owner.
  /// </summary>
  private void contextMenuStripItem_Click(object sender, EventArgs e)
  {
    ToolStripDropDownItem toolStripDropDownItem = sender as ToolStripDropDownItem;
    if (toolStripDropDownItem == null)
    {
      return;
    }
    ContextMenuStrip parent = GetParent(toolStripDropDownItem);
    if (parent == null || parent.Tag == null)
    {
      return;
    }
    if (parent.Tag is UserControlElement)
    {
      UserControlElement userControlElement = (UserControlElement)parent.Tag;
      if (userControlElement == this)
      {
        userControlElement.ExecuteToolStripDropDownItem(toolStripDropDownItem);
      }
    }
    else if (parent.Tag is UserControlElementItem)
    {
      UserControlElementItem userControlElementItem = (UserControlElementItem)parent.Tag;
      if (userControlElementItem.ItemData != null && userControlElementItem.ItemData.ParentElement == this)
      {
        userControlElementItem.ExecuteToolStripDropDownItem(toolStripDropDownItem);
      }
    }
  }

  /// <summary>
  /// Setting the count to 0 first leaves the menu list null. The paint styles make all drawing go
  /// through the control's own paint with double buffering. The static StyleChanged subscription is
  /// removed again in Dispose.
  /// </summary>
  public UserControlElement()
  {
    ContextMenuStripCount = 0;
    SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, value: true);
    // Before InitializeComponent: under Mono its layout raises Resize, which refreshes the items.
    allItemList = new UserControlElementAllItemList();
    InitializeComponent();
    lastSynchronisationTicks = -1L;
    version = 0u;
    freeControlList = new UserControlElementFreeControlList();
    selectedItems = new UserControlElementItemDataSelectedCollection(this);
    updating = false;
    needUpdate = false;
    imageList = utilUI.ResourceImageList.Default;
    updateItemList = new List<UserControlElementItem>();
    toolTipItemData = new ToolTipData(this);
    multiSelect = false;
    startRectSelection = Point.Empty;
    updateCount = 0;
    syncCount = 0;
    rectangleSelectionControl = new FormSelectionRectangle();
    rectangleSelectionControl.Visible = false;
    rectangleSelectionList = new List<UserControlElementItemData>();
    proposedItemHeight = 0;
    activateItemData = null;
    activateItemDateAtTime = DateTime.MinValue;
    navigateToIsNewChar = true;
    navigateToString = "";
    navigateToLastDate = DateTime.MinValue;
    LostFocus += UserControlElement_LostFocus;
    VisibleChanged += UserControlElement_VisibleChanged;
    utilUI.VisualStyle.StyleChanged += VisualStyle_StyleChanged;
  }

  /// <summary>
  /// Reapplies the background colour and then repaints with UpdateStyle raised.
  /// </summary>
  private void VisualStyle_StyleChanged(VisualStyle style)
  {
    BackColor = utilUI.Colors.DefaultBackgroundColor();
    OnUpdateStyle();
  }

  /// <summary>
  /// UpdateStyle is true only for the length of this Refresh, so code running inside it can tell
  /// that a style change caused the repaint. Derived elements may override this.
  /// </summary>
  protected virtual void OnUpdateStyle()
  {
    UpdateStyle = true;
    Refresh();
    UpdateStyle = false;
  }

  /// <summary>
  /// Becoming visible triggers an immediate synchronization instead of waiting for the next idle
  /// pass.
  /// </summary>
  private void UserControlElement_VisibleChanged(object sender, EventArgs e)
  {
    if (Visible)
    {
      SynchronizeNow();
    }
  }

  internal void IncControlCount()
  {
    controlCount++;
  }

  /// <summary>
  /// Any exception from a Synchronize subscriber is passed to ExceptionHandler.Handle and not
  /// rethrown. Idle passes and mouse handling therefore carry on after a failing subscriber.
  /// </summary>
  internal void SynchronizeNow()
  {
    try
    {
      if (this.Synchronize != null)
      {
        this.Synchronize();
      }
    }
    catch (Exception e)
    {
      ExceptionHandler.Handle(e);
    }
  }

  /// <summary>
  /// Resets only the version and the selection; allItemList and the item controls are left as they
  /// are.
  /// </summary>
  public void Clear()
  {
    version = 0u;
    selectedItems.Clear();
  }

  /// <summary>
  /// Each idle pass takes exactly one branch, in priority order: a pending full refresh, then the
  /// queued control updates, then a timed synchronization. Synchronize therefore waits while
  /// updates are queued. For example, with needUpdate set and three controls queued, this pass
  /// refreshes and a later pass drains the queue.
  /// </summary>
  protected override void OnIdle()
  {
    base.OnIdle();
    if (needUpdate)
    {
      Refresh();
      return;
    }
    if (updateItemList.Count == 0)
    {
      API.GetSystemTime(out var time);
      long ticks = time.TicksOfDay / 100;
      if (ticks != lastSynchronisationTicks)
      {
        SynchronizeNow();
        lastSynchronisationTicks = ticks;
      }
    }
    else
    {
      for (int i = 0; i < updateItemList.Count; i++)
      {
        updateItemList[i].InternalUpdateControl();
      }
      updateItemList.Clear();
    }
  }

  /// <summary>
  /// Sets updated to true if at least one item is visible, and refreshes each visible item. Derived
  /// elements override this to change what gets refreshed.
  /// </summary>
  protected virtual void RefreshElement(ref bool updated)
  {
    foreach (UserControlElementItemData item in AllItemList)
    {
      if (item.Visible)
      {
        updated = true;
        item.Refresh();
      }
    }
  }

  /// <summary>
  /// Hides Control.Refresh. The base repaint and the updateCount increment happen only if some item
  /// was visible. Any failure is rethrown wrapped in an ApplicationException carrying the element's
  /// type name.
  /// </summary>
  public new void Refresh()
  {
    bool updated = false;
    try
    {
      SuspendLayout();
      RefreshElement(ref updated);
      ResumeLayout();
      if (updated)
      {
        base.Refresh();
        updateCount++;
      }
    }
    catch (Exception innerException)
    {
      throw new ApplicationException(GetType().FullName, innerException);
    }
    finally
    {
      needUpdate = false;
    }
  }

  /// <summary>
  /// needUpdate is cleared before calling Refresh. Refresh repaints through base.Refresh, and the
  /// Paint event that repaint raises must not start another refresh.
  /// </summary>
  private void UserControlElement_Paint(object sender, PaintEventArgs e)
  {
    if (needUpdate)
    {
      needUpdate = false;
      Refresh();
    }
  }

  /// <summary>
  /// Unlike Update, a resize refreshes at once rather than waiting for idle.
  /// </summary>
  private void UserControlElement_Resize(object sender, EventArgs e)
  {
    needUpdate = true;
    Refresh();
  }

  /// <summary>
  /// Hides Control.Update and only marks the element dirty; the redraw follows on the next idle
  /// pass or paint. Inside a BeginUpdate/EndUpdate bracket it does nothing.
  /// </summary>
  public new void Update()
  {
    if (!Updating)
    {
      needUpdate = true;
    }
  }

  /// <summary>
  /// Calls are not nested: two BeginUpdate calls followed by a single EndUpdate still clear
  /// updating. Each call adds one to syncCount.
  /// </summary>
  public void BeginUpdate()
  {
    updating = true;
    syncCount++;
  }

  /// <summary>
  /// Clears the flag first so that the Update call below actually marks the element dirty.
  /// </summary>
  public virtual void EndUpdate()
  {
    updating = false;
    Update();
  }

  /// <summary>
  /// Reads the item's current Selected flag, not a value stored in the message, so the collection
  /// follows the item's own state. The item is then asked to update its look.
  /// </summary>
  private void HandleNotifyUpdateSelected(NotifyUpdateSelected notifyUpdateSelected)
  {
    if (notifyUpdateSelected.ItemData != null)
    {
      if (notifyUpdateSelected.ItemData.Selected)
      {
        SelectedItems.Add(notifyUpdateSelected.ItemData);
      }
      else
      {
        SelectedItems.Remove(notifyUpdateSelected.ItemData);
      }
      notifyUpdateSelected.ItemData.Update();
    }
  }

  private void HandleNotifyUpdateSelectable(NotifyUpdateSelectable notifyUpdateSelectable)
  {
    _ = notifyUpdateSelectable.ItemData;
  }

  /// <summary>
  /// Asks the item to update its look.
  /// </summary>
  private void HandleNotifyUpdateHighlighted(NotifyUpdateHighlighted notifyUpdateHighlighted)
  {
    if (notifyUpdateHighlighted.ItemData != null)
    {
      notifyUpdateHighlighted.ItemData.Update();
    }
  }

  /// <summary>
  /// A removed item whose control is still bound goes to freeControlList before it leaves the item
  /// list and the selection.
  /// </summary>
  private void HandleNotifyUpdateRemove(NotifyUpdateRemove notifyUpdateRemove)
  {
    if (notifyUpdateRemove.ItemData != null)
    {
      if (notifyUpdateRemove.ItemData.Control != null && !notifyUpdateRemove.ItemData.Control.IsFree)
      {
        freeControlList.Add(notifyUpdateRemove.ItemData);
      }
      allItemList.Remove(notifyUpdateRemove.ItemData);
      selectedItems.Remove(notifyUpdateRemove.ItemData);
    }
  }

  /// <summary>
  /// Raises an item's height to proposedItemHeight, leaving zero-height items untouched. For
  /// example, with a proposed height of 18, a height of 14 becomes 18 while 0 and 20 stay as they
  /// are.
  /// </summary>
  private void HandleNotifyUpdateAdd(NotifyUpdateAdd notifyUpdateAdd)
  {
    if (notifyUpdateAdd.ItemData != null)
    {
      Size size = notifyUpdateAdd.ItemData.Size;
      if (size.Height > 0 && proposedItemHeight > 0 && size.Height < proposedItemHeight)
      {
        notifyUpdateAdd.ItemData.Size = new Size(size.Width, proposedItemHeight);
      }
      allItemList.Add(notifyUpdateAdd.ItemData);
    }
  }

  /// <summary>
  /// Applies the single-removal steps to each entry of Items. The message's own ItemData is not
  /// removed unless it also appears in that list.
  /// </summary>
  private void HandleNotifyUpdateRemoveList(NotifyUpdateRemoveList notifyUpdateRemoveList)
  {
    if (notifyUpdateRemoveList == null)
    {
      return;
    }
    foreach (UserControlElementItemData item in notifyUpdateRemoveList.Items)
    {
      if (item.Control != null && !item.Control.IsFree)
      {
        freeControlList.Add(item);
      }
      allItemList.Remove(item);
      selectedItems.Remove(item);
    }
  }

  /// <summary>
  /// Order matters because NotifyUpdateRemoveList is a NotifyUpdateRemove. Types with no branch
  /// here are ignored unless a derived element overrides this method. A null message is ignored.
  /// </summary>
  public virtual void NotifyUpdate(NotifyUpdateBase notifyUpdateBase)
  {
    if (notifyUpdateBase == null)
    {
      return;
    }
    if (notifyUpdateBase is NotifyUpdateAdd)
    {
      HandleNotifyUpdateAdd((NotifyUpdateAdd)notifyUpdateBase);
      return;
    }
    if (notifyUpdateBase is NotifyUpdateRemoveList)
    {
      HandleNotifyUpdateRemoveList((NotifyUpdateRemoveList)notifyUpdateBase);
      return;
    }
    if (notifyUpdateBase is NotifyUpdateRemove)
    {
      HandleNotifyUpdateRemove((NotifyUpdateRemove)notifyUpdateBase);
      return;
    }
    if (notifyUpdateBase is NotifyUpdateSelected)
    {
      HandleNotifyUpdateSelected((NotifyUpdateSelected)notifyUpdateBase);
      return;
    }
    if (notifyUpdateBase is NotifyUpdateSelectable)
    {
      HandleNotifyUpdateSelectable((NotifyUpdateSelectable)notifyUpdateBase);
      return;
    }
    if (notifyUpdateBase is NotifyUpdateHighlighted)
    {
      HandleNotifyUpdateHighlighted((NotifyUpdateHighlighted)notifyUpdateBase);
    }
  }

  /// <summary>
  /// Raises UpdateSelected only when someone subscribes; the same pattern is used for
  /// UpdateSelectable below.
  /// </summary>
  internal void CallbackUpdateSelected(UserControlElementItemData itemData, bool selected)
  {
    if (this.UpdateSelected != null)
    {
      this.UpdateSelected(itemData, selected);
    }
  }

  internal void CallbackUpdateSelectable(UserControlElementItemData itemData, bool selectable)
  {
    if (this.UpdateSelectable != null)
    {
      this.UpdateSelectable(itemData, selectable);
    }
  }

  /// <summary>
  /// Estimates each menu level's width as the width of its first item. It subtracts that from the
  /// remaining budget and recurses into submenus with what is left. For example, a budget of 300
  /// minus 180 leaves 120, and a submenu 150 wide takes it to -30, so the result is true.
  /// </summary>
  public bool IsContextMenuItemLargerThenScreenWidth(ToolStripItemCollection itemCollection, int maxWidth)
  {
    if (itemCollection.Count > 0)
    {
      maxWidth -= itemCollection[0].Width;
    }
    if (maxWidth < 0)
    {
      return true;
    }
    bool flag = false;
    foreach (object item in itemCollection)
    {
      ToolStripMenuItem toolStripMenuItem = item as ToolStripMenuItem;
      if (toolStripMenuItem != null)
      {
        if (toolStripMenuItem.DropDownItems.Count > 0)
        {
          flag = IsContextMenuItemLargerThenScreenWidth(toolStripMenuItem.DropDownItems, maxWidth);
        }
        if (flag)
        {
          break;
        }
      }
    }
    return flag;
  }

  /// <summary>
  /// Same walk as the width check, but one first-item height is taken per level, and a remaining
  /// budget of exactly 0 already counts as overflowing.
  /// </summary>
  public bool IsContextMenuItemLowerThenScreenBottom(ToolStripItemCollection itemCollection, int maxHeight)
  {
    if (itemCollection.Count > 0)
    {
      maxHeight -= itemCollection[0].Height;
    }
    if (maxHeight <= 0)
    {
      return true;
    }
    bool flag = false;
    foreach (object item in itemCollection)
    {
      ToolStripMenuItem toolStripMenuItem = item as ToolStripMenuItem;
      if (toolStripMenuItem != null)
      {
        if (toolStripMenuItem.DropDownItems.Count > 0)
        {
          flag = IsContextMenuItemLowerThenScreenBottom(toolStripMenuItem.DropDownItems, maxHeight);
        }
        if (flag)
        {
          break;
        }
      }
    }
    return flag;
  }

  /// <summary>
  /// pt is in screen coordinates. Submenus open to the left when they would run past the screen's
  /// right edge, and upward (AboveLeft or AboveRight) when they would run past the bottom. The
  /// point is then pulled in so the menu itself fits, and converted to client coordinates for Show.
  /// </summary>
  public void ShowContextMenu(Point pt, ContextMenuStrip contextMenuStrip)
  {
    BeforeShowContextMenuStripEventArgs beforeShowContextMenuStripEventArgs = new BeforeShowContextMenuStripEventArgs(this, pt, contextMenuStrip);
    if (!Callback(beforeShowContextMenuStripEventArgs))
    {
      return;
    }
    Rectangle bounds = Screen.FromPoint(pt).Bounds;
    if (IsContextMenuItemLargerThenScreenWidth(contextMenuStrip.Items, bounds.Right - pt.X))
    {
      contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.Left;
    }
    else
    {
      contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.Default;
    }
    if (IsContextMenuItemLowerThenScreenBottom(contextMenuStrip.Items, bounds.Bottom - pt.Y))
    {
      if (contextMenuStrip.DefaultDropDownDirection == ToolStripDropDownDirection.Left)
      {
        contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.AboveLeft;
      }
      else
      {
        contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.AboveRight;
      }
    }
    else if (contextMenuStrip.DefaultDropDownDirection != ToolStripDropDownDirection.Left)
    {
      contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.Default;
    }
    if (pt.X > bounds.Right - contextMenuStrip.Width)
    {
      pt.X = bounds.Right - contextMenuStrip.Width;
    }
    if (pt.Y > bounds.Bottom - contextMenuStrip.Height)
    {
      pt.Y = bounds.Bottom - contextMenuStrip.Height;
    }
    pt = PointToClient(pt);
    // The owner the menu's click handler looks for; Mono leaves SourceControl empty here.
    contextMenuStrip.Tag = this;
    contextMenuStrip.Show(this, pt.X, pt.Y);
  }

  /// <summary>
  /// Returns the result of Callback, which derived elements may replace by overriding.
  /// </summary>
  public virtual bool ExecuteToolStripDropDownItem(ToolStripDropDownItem toolStripDropDownItem)
  {
    ExecuteToolStripDropDownItemEventArgs executeToolStripDropDownItemEventArgs = new ExecuteToolStripDropDownItemEventArgs(this, toolStripDropDownItem);
    return Callback(executeToolStripDropDownItemEventArgs);
  }

  /// <summary>
  /// Hides Control.Invalidate for callers typed as this class: it only writes an error trace and
  /// invalidates nothing, so repaints must go through Update or Refresh.
  /// </summary>
  public new void Invalidate()
  {
    InternalTrace.Error("dont call this");
  }

  public virtual void SetEnabled(bool flag)
  {
    Enabled = flag;
  }

  /// <summary>
  /// Only sends a NotifyUpdateMakeVisible message, so any scrolling depends on a NotifyUpdate
  /// override.
  /// </summary>
  public virtual void MakeVisible(UserControlElementItemData itemData, MoveItem flag)
  {
    NotifyUpdate(new NotifyUpdateMakeVisible(itemData, flag));
  }

  /// <summary>
  /// Returns whether an item with that handle exists, not whether anything actually scrolled.
  /// </summary>
  public bool MakeVisible(uint dataHandle, MoveItem flag)
  {
    UserControlElementItemData userControlElementItemData = AllItemList.FindByHandle(dataHandle);
    if (userControlElementItemData != null)
    {
      MakeVisible(userControlElementItemData, flag);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Scans the child controls rather than allItemList. It picks the fully visible item lowest on
  /// screen, keeping the given item when nothing lies below it. isLast is true when no next item
  /// exists after the result, or when no item was found at all.
  /// </summary>
  public UserControlElementItemData LastVisibleItemFrom(UserControlElementItemData selectedItemData, out bool isLast)
  {
    UserControlElementItemData lastItemData = selectedItemData;
    UserControlElementItemData itemData = null;
    UserControlElementItem userControlElementItem = null;
    isLast = true;
    foreach (Control control in Controls)
    {
      userControlElementItem = control as UserControlElementItem;
      if (userControlElementItem == null || userControlElementItem.ItemData == null)
      {
        continue;
      }
      itemData = userControlElementItem.ItemData;
      if (itemData.IsFullyVisible && (lastItemData == null || lastItemData.Location.Y < itemData.Location.Y))
      {
        lastItemData = itemData;
      }
    }
    if (lastItemData != null)
    {
      lastItemData.GetNextItem(expandable: false, firstItem: true, out itemData);
      isLast = itemData == null;
    }
    return lastItemData;
  }

  /// <summary>
  /// Picks the fully visible child item highest on screen. isFirst is true when it has no previous
  /// item, or when no item was found.
  /// </summary>
  public UserControlElementItemData FirstVisibleItemFrom(UserControlElementItemData selectedItemData, out bool isFirst)
  {
    UserControlElementItemData firstItemData = null;
    UserControlElementItemData itemData = null;
    UserControlElementItem userControlElementItem = null;
    isFirst = true;
    foreach (Control control in Controls)
    {
      userControlElementItem = control as UserControlElementItem;
      if (userControlElementItem == null || userControlElementItem.ItemData == null)
      {
        continue;
      }
      itemData = userControlElementItem.ItemData;
      if (itemData.IsFullyVisible && (firstItemData == null || firstItemData.Location.Y > itemData.Location.Y))
      {
        firstItemData = itemData;
      }
    }
    if (firstItemData != null)
    {
      firstItemData.GetPrevItem(expandable: false, firstItem: true, out itemData);
      isFirst = itemData == null;
    }
    return firstItemData;
  }

  /// <summary>
  /// Selects every visible, selectable item without callbacks. It then re-selects the first
  /// selected item with a callback, so listeners get one notification rather than one per item.
  /// </summary>
  public void SelectAllItems()
  {
    if (allItemList == null)
    {
      return;
    }
    foreach (UserControlElementItemData allItem in allItemList)
    {
      if (allItem.Visible && allItem.Selectable)
      {
        allItem.SetSelection(sendCallback: false, selected: true, UserControlElementItem.SelectedChangedEventArgs.States.None, UserControlElementItem.ModifierKeyState.Ctrl);
      }
    }
    if (selectedItems.FirstItem != null)
    {
      selectedItems.FirstItem.SetSelection(sendCallback: true, selected: true, UserControlElementItem.SelectedChangedEventArgs.States.None, UserControlElementItem.ModifierKeyState.Ctrl);
    }
  }

  /// <summary>
  /// True while the selection overlay is shown, that is after a drag has moved more than 10 pixels
  /// from its anchor.
  /// </summary>
  public bool IsRectangleSelecting => rectangleSelectionControl.Visible;

  /// <summary>
  /// The first call of a drag only records the anchor and clears the selection when no modifier key
  /// is held; nothing is drawn yet. Later calls ignore moves within 10 pixels of the anchor on both
  /// axes. After that they rebuild the rectangle, toggle the items it crosses, autoscroll at the
  /// edges and move the overlay.
  /// </summary>
  public void RectangleSelection(Point clientMousePosition)
  {
    if (IsDragDropping)
    {
      RectangleSelectionEnd();
      return;
    }
    bool scrollNeeded = false;
    Point startPoint = Point.Empty;
    Rectangle itemRect = Rectangle.Empty;
    Rectangle selectionRect = Rectangle.Empty;
    UserControlElementItem.ModifierKeyState modifier = UserControlElementItem.ModifierKeyEventArgs.GetModifier(ModifierKeys);
    if (startRectSelection.IsEmpty)
    {
      BeforeRectangleSelectionEventArgs e = new BeforeRectangleSelectionEventArgs(this);
      Callback(e);
      if (!e.Cancel)
      {
        if (modifier == UserControlElementItem.ModifierKeyState.None)
        {
          selectedItems.Clear();
        }
        rectangleSelectionList.Clear();
        startRectSelection = clientMousePosition;
        startRectSelection.X -= base.AutoScrollPosition.X;
        startRectSelection.Y -= base.AutoScrollPosition.Y;
        rectangleSelectionControl.Location = PointToScreen(clientMousePosition);
      }
      SynchronizeNow();
      return;
    }
    if (Math.Abs(startRectSelection.X - clientMousePosition.X) <= 10 && Math.Abs(startRectSelection.Y - clientMousePosition.Y) <= 10)
    {
      return;
    }
    scrollNeeded = clientMousePosition.Y >= base.Height || clientMousePosition.Y <= 0;
    // The rectangle is built in client coordinates and clamped at 0 on the left and top. For
    // example, an anchor at content (50,200) with AutoScrollPosition (0,-100) gives startPoint
    // (50,100). A pointer at (120,40) then gives X 50, Y 40, width 70 and height 60.
    selectionRect.X = ((clientMousePosition.X >= 0) ? clientMousePosition.X : 0);
    selectionRect.Y = ((clientMousePosition.Y >= 0) ? clientMousePosition.Y : 0);
    startPoint.X = startRectSelection.X + base.AutoScrollPosition.X;
    startPoint.Y = startRectSelection.Y + base.AutoScrollPosition.Y;
    if (startPoint.X < 0)
    {
      startPoint.X = 0;
    }
    if (startPoint.Y < 0)
    {
      startPoint.Y = 0;
    }
    // This normalises the rectangle so Width and Height are never negative whichever way the
    // pointer moved from the anchor, nor below one pixel: a window of width 0 is refused.
    selectionRect.Width = Math.Max(1, Math.Abs(startPoint.X - selectionRect.X));
    selectionRect.Height = Math.Max(1, Math.Abs(startPoint.Y - selectionRect.Y));
    if (startPoint.X < selectionRect.X)
    {
      selectionRect.X = startPoint.X;
    }
    if (startPoint.Y < selectionRect.Y)
    {
      selectionRect.Y = startPoint.Y;
    }
    // Each visible item is tested as a full-width band. An item entering the rectangle is recorded
    // and selected; with Ctrl held, an already selected item is deselected instead. An item
    // leaving the rectangle has that change reverted. Without a modifier, an item that is already
    // selected is left out of the list.
    int listIndex = -1;
    UserControlElementItemData scrollItem = null;
    foreach (UserControlElementItemData allItem in allItemList)
    {
      if (!allItem.Visible)
      {
        continue;
      }
      itemRect = new Rectangle(0, allItem.Location.Y, base.Width, allItem.Size.Height);
      // The scroll target is the first visible item that crosses the bottom edge when the pointer
      // is below the control, or the top edge when it is above.
      if (scrollItem == null)
      {
        if (scrollNeeded && clientMousePosition.Y >= base.Height && itemRect.Bottom >= base.Height)
        {
          scrollItem = allItem;
        }
        else if (scrollNeeded && clientMousePosition.Y <= 0 && itemRect.Top < 0)
        {
          scrollItem = allItem;
        }
      }
      listIndex = rectangleSelectionList.IndexOf(allItem);
      if (selectionRect.IntersectsWith(itemRect))
      {
        if (listIndex == -1 && (!allItem.Selected || modifier != UserControlElementItem.ModifierKeyState.None))
        {
          rectangleSelectionList.Add(allItem);
          if (modifier == UserControlElementItem.ModifierKeyState.Ctrl && allItem.Selected)
          {
            allItem.SetSelection(sendCallback: true, selected: false, UserControlElementItem.SelectedChangedEventArgs.States.MouseButtonLeft, modifier);
          }
          else
          {
            allItem.SetSelection(sendCallback: true, selected: true, UserControlElementItem.SelectedChangedEventArgs.States.MouseButtonLeft, modifier);
          }
        }
      }
      else if (listIndex > -1)
      {
        rectangleSelectionList.Remove(allItem);
        if (modifier == UserControlElementItem.ModifierKeyState.Ctrl && !allItem.Selected)
        {
          allItem.SetSelection(sendCallback: true, selected: true, UserControlElementItem.SelectedChangedEventArgs.States.MouseButtonLeft, modifier);
        }
        else
        {
          allItem.SetSelection(sendCallback: true, selected: false, UserControlElementItem.SelectedChangedEventArgs.States.MouseButtonLeft, modifier);
        }
      }
    }
    if (scrollItem != null)
    {
      // Computes the distance outside the control as a value of 0 or less; for example, Height 400
      // and pointer Y 430 give -30. The wait is 2 × AutoScrollImageOption plus
      // AutoScrollReducingFactor times that distance, so with a positive factor it gets shorter
      // further out. The wait spins until the time has passed.
      int delay = clientMousePosition.Y;
      if (delay >= base.Height)
      {
        delay = base.Height - delay;
      }
      if (delay <= 0)
      {
        delay = 2 * utilUI.Times.AutoScrollImageOption + utilUI.Times.AutoScrollReducingFactor * delay;
        if (delay > 0)
        {
          DateTime dateTime = DateTime.Now.AddMilliseconds(delay);
          while (dateTime > DateTime.Now)
          {
          }
        }
      }
      if (scrollNeeded)
      {
        // Extends the rectangle upward by the scrolled item's height before asking for that item
        // to be brought into view.
        selectionRect.Height += scrollItem.Size.Height;
        selectionRect.Y -= scrollItem.Size.Height;
        if (clientMousePosition.Y >= base.Height)
        {
          NotifyUpdate(new NotifyUpdateMakeVisible(scrollItem, MoveItem.Bottom));
        }
        else
        {
          NotifyUpdate(new NotifyUpdateMakeVisible(scrollItem, MoveItem.Top));
        }
      }
    }
    // The overlay is moved only when its bounds change. ParentBounds is set to the client area in
    // screen coordinates, sized to the DisplayRectangle.
    selectionRect.Location = PointToScreen(selectionRect.Location);
    if (!rectangleSelectionControl.Bounds.Equals(selectionRect))
    {
      rectangleSelectionControl.Location = selectionRect.Location;
      rectangleSelectionControl.Size = selectionRect.Size;
      rectangleSelectionControl.ParentBounds = new Rectangle(PointToScreen(base.ClientRectangle.Location), base.DisplayRectangle.Size);
      if (!rectangleSelectionControl.Visible)
      {
        rectangleSelectionControl.Visible = true;
        rectangleSelectionControl.BringToFront();
      }
    }
  }

  /// <summary>
  /// Resets the anchor so the next left-button move starts a fresh selection. It then informs the
  /// host and synchronizes.
  /// </summary>
  public void RectangleSelectionEnd()
  {
    startRectSelection = Point.Empty;
    rectangleSelectionControl.Visible = false;
    rectangleSelectionList.Clear();
    Callback(new RectangleSelectionEndEventArgs(this));
    SynchronizeNow();
  }

  /// <summary>
  /// Depth-first search that focuses every ToolStrip among the descendants, without looking inside
  /// the ToolStrips themselves.
  /// </summary>
  private void FindToolStrip(Control control)
  {
    foreach (Control childControl in control.Controls)
    {
      if (childControl is ToolStrip)
      {
        childControl.Focus();
      }
      else if (childControl.Controls.Count > 0)
      {
        FindToolStrip(childControl);
      }
    }
  }

  /// <summary>
  /// Returns the first item in list order whose vertical band contains pos.Y. Both ends are
  /// inclusive, so a point on a shared boundary belongs to the earlier item. X and visibility are
  /// not checked.
  /// </summary>
  public UserControlElementItemData GetItemDataAt(Point pos)
  {
    UserControlElementItemData result = null;
    foreach (UserControlElementItemData allItem in AllItemList)
    {
      Point location = allItem.Location;
      if (location.Y <= pos.Y && location.Y + allItem.Size.Height >= pos.Y)
      {
        result = allItem;
        break;
      }
    }
    return result;
  }

  /// <summary>
  /// keyValue is a virtual-key code. MapVirtualKey with map type 2 turns it into its character, or
  /// 0 when it has none. The search looks for an item whose first text starts with the typed
  /// prefix, ignoring case. It runs from the single selected item forward, then from the start of
  /// the list up to that item.
  /// </summary>
  public void NavigateToItem(uint keyValue)
  {
    if (allItemList.Count == 0)
    {
      return;
    }
    UserControlElementItemData selectedItemData = null;
    UserControlElementItemData foundItemData = null;
    char keyChar = Convert.ToChar(API.MapVirtualKey(keyValue, 2u));
    // A key without a character (an arrow, Home, End) is no search.
    if (keyChar == '\0')
    {
      return;
    }
    bool isNewString = true;
    DateTime now = DateTime.Now;
    // On a fresh press, the same single letter again or a pause of at least
    // AutoNavigateToConcatString restarts the prefix. For example, "a","a" searches past the
    // current item for the next "a…", while a quick "a","b" searches for "ab" and may keep the
    // current item. Without a fresh press, the call spins for AutoNavigateToWaitForNext and then
    // searches again with the same prefix.
    if (navigateToIsNewChar)
    {
      if (navigateToString.Length == 1 && navigateToString[0] == keyChar || now.Subtract(navigateToLastDate).TotalMilliseconds >= utilUI.Times.AutoNavigateToConcatString)
      {
        navigateToString = keyChar.ToString();
      }
      else
      {
        navigateToString += keyChar.ToString();
        isNewString = false;
      }
    }
    else
    {
      DateTime dateTime = now.AddMilliseconds(utilUI.Times.AutoNavigateToWaitForNext);
      while (dateTime > DateTime.Now)
      {
      }
    }
    // Searching from the selection needs exactly one selected item; otherwise only the pass from
    // the top of the list runs.
    if (selectedItems.Count == 1)
    {
      selectedItemData = selectedItems.FirstItem;
    }
    UserControlElementItemData currentItemData = selectedItemData;
    while (foundItemData == null && currentItemData != null)
    {
      // When the prefix was restarted, the selected item itself is skipped so that repeating a
      // letter moves on. Items need at least one text and a nonzero height to match. The walk
      // stops once it comes back round to the starting item.
      if ((!isNewString || currentItemData != selectedItemData) && currentItemData.TextCount > 0 && currentItemData.Size.Height > 0 && currentItemData.GetTextItem(0).Text.StartsWith(navigateToString, StringComparison.CurrentCultureIgnoreCase))
      {
        foundItemData = currentItemData;
      }
      if (foundItemData == null)
      {
        currentItemData.GetNextItem(expandable: true, firstItem: true, out currentItemData);
        if (currentItemData == selectedItemData)
        {
          currentItemData = null;
        }
      }
    }
    currentItemData = allItemList[0];
    while (foundItemData == null && currentItemData != null)
    {
      if (currentItemData.TextCount > 0 && currentItemData.Size.Height > 0 && currentItemData.GetTextItem(0).Text.StartsWith(navigateToString, StringComparison.CurrentCultureIgnoreCase))
      {
        foundItemData = currentItemData;
      }
      if (foundItemData == null)
      {
        currentItemData.GetNextItem(expandable: true, firstItem: true, out currentItemData);
        if (currentItemData == selectedItemData)
        {
          currentItemData = null;
        }
      }
    }
    if (foundItemData != null)
    {
      foundItemData.SelectItemNow();
      foundItemData.MakeVisible();
    }
    // Clears the fresh-press flag, so a further call without NavigateToItemIsNewChar counts as a
    // held key rather than a new letter.
    navigateToLastDate = now;
    navigateToIsNewChar = false;
  }

  /// <summary>
  /// Called to mark the next NavigateToItem call as a new key press rather than a held key.
  /// </summary>
  public void NavigateToItemIsNewChar()
  {
    navigateToIsNewChar = true;
  }

  /// <summary>
  /// Deactivates the item whose control currently has focus. It then stores the new item together
  /// with the time from which it may activate; negative delays count as 0.
  /// </summary>
  public void SetActivateItemData(UserControlElementItemData itemData, long milliseconds)
  {
    if (base.ActiveControl != null && base.ActiveControl is UserControlElementItem)
    {
      (base.ActiveControl as UserControlElementItem).ItemData.DeactivateItem();
    }
    activateItemData = itemData;
    if (milliseconds < 0)
    {
      milliseconds = 0L;
    }
    activateItemDateAtTime = DateTime.Now.AddMilliseconds(milliseconds);
  }

  public UserControlElementItemData GetActivateItemData()
  {
    return activateItemData;
  }

  public DateTime GetActivateDateTime()
  {
    return activateItemDateAtTime;
  }

  /// <summary>
  /// Selects the first enabled, selectable item that accepts immediate activation, and stops there.
  /// </summary>
  public void ActivateFirstItem()
  {
    foreach (UserControlElementItemData item in AllItemList)
    {
      if (item != null && item.Enabled && item.Selectable && item.SetActivateItem(0L))
      {
        item.SelectItemNow();
        break;
      }
    }
  }

  /// <summary>
  /// Activates only when exactly one item is selected.
  /// </summary>
  public void ActivateSelectedItem()
  {
    if (SelectedItems != null && SelectedItems.Count == 1 && SelectedItems.LastItem != null)
    {
      SelectedItems.LastItem.SetActivateItem(0L);
    }
  }

  /// <summary>
  /// Run on every mouse press and on focus loss. It restores the pending item and then forgets it.
  /// </summary>
  public void RestoreActivatedItem()
  {
    if (activateItemData != null)
    {
      activateItemData.RestoreItem(true);
    }
    activateItemData = null;
  }

  /// <summary>
  /// ToolStrips are focused before base.OnMouseDown raises MouseDown, so the handler below runs
  /// after the focus move.
  /// </summary>
  protected override void OnMouseDown(MouseEventArgs e)
  {
    FindToolStrip(this);
    base.OnMouseDown(e);
  }

  /// <summary>
  /// Every press ends any drag selection, so a new anchor is taken on the next left-button move.
  /// </summary>
  private void UserControlElement_MouseDown(object sender, MouseEventArgs e)
  {
    RestoreActivatedItem();
    RectangleSelectionEnd();
  }

  private void UserControlElement_LostFocus(object sender, EventArgs e)
  {
    RestoreActivatedItem();
  }

  /// <summary>
  /// Rubber-band selection needs both the left button and multiSelect.
  /// </summary>
  private void UserControlElement_MouseMove(object sender, MouseEventArgs e)
  {
    if (e.Button == MouseButtons.Left && multiSelect)
    {
      RectangleSelection(e.Location);
    }
  }

  /// <summary>
  /// A button release that ends a drag does nothing else. Otherwise every selected item has its
  /// selection set again without callbacks.
  /// </summary>
  private void UserControlElement_MouseUp(object sender, MouseEventArgs e)
  {
    if (e.Button == MouseButtons.Left && multiSelect && IsRectangleSelecting)
    {
      RectangleSelectionEnd();
      return;
    }
    foreach (object selectedItem in selectedItems)
    {
      ((UserControlElementItemData)selectedItem).SetSelection(sendCallback: false, selected: true, UserControlElementItem.SelectedChangedEventArgs.States.MouseButtonLeft, UserControlElementItem.ModifierKeyState.None);
    }
  }

  /// <summary>
  /// Autoscroll runs before the base class raises DragEnter or DragOver to handlers.
  /// </summary>
  protected override void OnDragEnter(DragEventArgs drgevent)
  {
    OnDragEvent(drgevent);
    base.OnDragEnter(drgevent);
  }

  protected override void OnDragOver(DragEventArgs drgevent)
  {
    OnDragEvent(drgevent);
    base.OnDragOver(drgevent);
  }

  /// <summary>
  /// e.X and e.Y are screen coordinates. Half the height of the item under the pointer sets the
  /// size of the edge zones. Inside the top zone the probe point sits just above the client area,
  /// and inside the bottom zone just below it. For example, with a 20-pixel item, a pointer at Y 4
  /// scrolls toward the top.
  /// </summary>
  public void OnDragEvent(DragEventArgs e)
  {
    if (!IsDragDropping)
    {
      return;
    }
    Point searchPoint = Point.Empty;
    Point clientPoint = PointToClient(new Point(e.X, e.Y));
    UserControlElementItemData itemDataAt = GetItemDataAt(clientPoint);
    if (itemDataAt == null)
    {
      return;
    }
    int halfHeight = itemDataAt.Size.Height / 2;
    MoveItem moveItem = MoveItem.None;
    if (clientPoint.Y <= halfHeight)
    {
      moveItem = MoveItem.Top;
      searchPoint = new Point(2, -2);
    }
    else if (clientPoint.Y >= base.Height - halfHeight)
    {
      moveItem = MoveItem.Bottom;
      searchPoint = new Point(2, base.Size.Height + 2);
    }
    if (moveItem == MoveItem.None)
    {
      return;
    }
    UserControlElementItemData userControlElementItemData = NextDraggedItem(searchPoint, moveItem);
    if (userControlElementItemData != null)
    {
      // The distance to the nearer edge sets the wait: AutoScrollImageOption plus
      // AutoScrollReducingFactor times that distance, in milliseconds. The wait spins before the
      // make-visible request is sent.
      int delay = clientPoint.Y;
      if (delay > halfHeight)
      {
        delay = base.Height - clientPoint.Y;
      }
      if (delay >= 0)
      {
        delay = utilUI.Times.AutoScrollImageOption + utilUI.Times.AutoScrollReducingFactor * delay;
        if (delay > 0)
        {
          DateTime dateTime = DateTime.Now.AddMilliseconds(delay);
          while (dateTime > DateTime.Now)
          {
          }
        }
      }
      NotifyUpdate(new NotifyUpdateMakeVisible(userControlElementItemData, moveItem));
    }
  }

  /// <summary>
  /// Returns the first item that is only partly visible, has a nonzero height and whose full-width
  /// band contains the probe point. Point.Empty or MoveItem.None yield null.
  /// </summary>
  protected virtual UserControlElementItemData NextDraggedItem(Point pt, MoveItem scrollTo)
  {
    if (scrollTo == MoveItem.None || pt.IsEmpty)
    {
      return null;
    }
    Rectangle rectangle = Rectangle.Empty;
    UserControlElementItemData result = null;
    foreach (UserControlElementItemData allItem in AllItemList)
    {
      if (!allItem.IsFullyVisible && allItem.Size.Height > 0)
      {
        rectangle = new Rectangle(0, allItem.Location.Y, base.Width, allItem.Size.Height);
        if (rectangle.Contains(pt))
        {
          result = allItem;
          break;
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Measures "Qq", which has both a tall letter and a descender, in the default font family at the
  /// current size. ToSize truncates the result, so 17.8 becomes 17, and the value is then raised to
  /// MinHeightManager if it is smaller.
  /// </summary>
  private void CalcProposedItemHeight()
  {
    using Font font = new Font(utilUI.Fonts.DefaultFont.Name, Font.Size, utilUI.Fonts.DefaultFont.Style, utilUI.Fonts.DefaultFont.Unit);
    using Graphics graphics = CreateGraphics();
    proposedItemHeight = graphics.MeasureString("Qq", font).ToSize().Height;
    if (proposedItemHeight < utilUI.Offsets.MinHeightManager)
    {
      proposedItemHeight = utilUI.Offsets.MinHeightManager;
    }
  }

  /// <summary>
  /// Raises too-short items to the new proposed height, leaving zero-height items alone. A resize
  /// message is sent for every item, changed or not.
  /// </summary>
  public virtual void FontSizeChanged()
  {
    foreach (UserControlElementItemData allItem in AllItemList)
    {
      if (allItem.Size.Height > 0 && proposedItemHeight > 0 && allItem.Size.Height < proposedItemHeight)
      {
        allItem.Size = new Size(allItem.Size.Width, proposedItemHeight);
      }
      NotifyUpdate(new NotifyUpdateResize(allItem));
    }
  }

  /// <summary>
  /// The height must be recomputed before FontSizeChanged applies it.
  /// </summary>
  private void UserControlElement_FontChanged(object sender, EventArgs e)
  {
    CalcProposedItemHeight();
    FontSizeChanged();
  }

  /// <summary>
  /// Hook called from the Closed handler when this element owns the menu; it does nothing unless
  /// overridden.
  /// </summary>
  public virtual void ContextMenuClosed()
  {
  }

  /// <summary>
  /// Hook for a double-click on a vertical splitter; it does nothing unless overridden.
  /// </summary>
  public virtual void DoubleClickVSplitter(UserControlElementItemVSplitter splitter)
  {
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // The static event would otherwise keep refreshing the disposed element on a style change.
      utilUI.VisualStyle.StyleChanged -= VisualStyle_StyleChanged;
    }
    // components is the designer container; it is disposed only when it has been created.
    if (disposing && components != null)
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// Wires the element's own paint, mouse, font and resize handlers. Because Resize refreshes
  /// immediately, allItemList must already exist when this runs.
  /// </summary>
  private void InitializeComponent()
  {
    SuspendLayout();
    base.AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
    base.AutoScaleMode = AutoScaleMode.Font;
    Name = nameof(UserControlElement);
    FontChanged += UserControlElement_FontChanged;
    Paint += UserControlElement_Paint;
    MouseDown += UserControlElement_MouseDown;
    MouseMove += UserControlElement_MouseMove;
    MouseUp += UserControlElement_MouseUp;
    Resize += UserControlElement_Resize;
    ResumeLayout(false);
  }
}
