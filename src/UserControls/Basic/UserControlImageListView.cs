/*
 * Shows a horizontal strip of fixed-width image tiles inside a fill-docked panel, with a left and
 * a right button that scroll the strip while they are held down. AddListItem and RemoveListItem
 * keep the items list, the panel's child controls and the width of listViewItemArea in step. Each
 * tile's scaled bitmap lives in the shared imageHashTable, keyed by bitmap handle, and is disposed
 * when the last tile using that handle goes. A click on a tile goes through
 * imageListViewItem_Click and ItemClick, which move selectedItem and raise SelectedChanged.
 * Holding a scroll button sets moveState, and OnIdle then calls ItemPanelMove each time the delay
 * in setValueTime has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using CutilDotNet;
using utilUI;

using utilUIDotNet.Controls;



namespace utilUIDotNet.UserControls.Basic
{
// -------------------------------------------------------------------------------------------------- //
// ImageListView - class
// -------------------------------------------------------------------------------------------------- //
  [ToolboxItem(true)]
  public class UserControlImageListView : UserControlBase
  {
    /// <summary>
    /// Raised with the tile whose click changed the selection.
    /// </summary>
    public delegate void SelectedChangedEventHandler(UserControlImageListViewItem item);

    /// <summary>
    /// Width given to every tile, scaled for DPI from 44; RemoveListItem and ItemPanelMove also use
    /// it as the step between tiles.
    /// </summary>
    private int listViewItemWidth;

    private ImageListStyles imageListStyle;

    private List<UserControlImageListViewItem> items;

    /// <summary>
    /// Panel width seen by the previous SizeChanged; the difference to the current width shifts a
    /// scrolled strip.
    /// </summary>
    private int lastPanelWidth;

    /// <summary>
    /// The whole strip in panel coordinates: X is the scroll offset (0 or negative), Width is the
    /// sum of the tile widths and Height follows the panel's client height.
    /// </summary>
    private Rectangle listViewItemArea;

    /// <summary>
    /// Last tile that became highlighted; it is not cleared when that tile loses its highlight.
    /// </summary>
    private UserControlImageListViewItem currentHighlighted;

    /// <summary>
    /// Index into items; -1 until something is selected.
    /// </summary>
    private int selectedItem;

    private MoveState moveState;
    private enum MoveState
    {
      None = 0,
      Forwards = 1,
      Backwards = 2
    }

    /// <summary>
    /// Earliest time for the next scroll step; each step pushes it on by
    /// Times.AutoScrollImageOption milliseconds, which sets the repeat rate.
    /// </summary>
    private DateTime setValueTime;

    /// <summary>
    /// Counter raised on Enter and by tiles on mouse enter, and lowered on Leave and mouse leave;
    /// the setter keeps it at 0 or above.
    /// </summary>
    private int hasFocus;

    /// <summary>
    /// Maps a bitmap handle to the scaled Image that every tile with that handle draws.
    /// </summary>
    private Hashtable imageHashTable;

    /// <summary>
    /// Read by tiles to decide whether their caption is shown.
    /// </summary>
    private bool enableText;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Panel controlPanelShowArea;
    private ControlButton controlButtonLeft;
    private ControlButton controlButtonRight;


    public event SelectedChangedEventHandler SelectedChanged;

    /// <summary>
    /// The setter does not raise SelectedChanged. A negative value becomes 0 and a value past the
    /// end also selects 0, so with 3 items, setting 5 selects index 0. The same index is applied
    /// again when that tile is not marked clicked.
    /// </summary>
    public int SelectedItem
    {
      get
      {
        return selectedItem;
      }
      set
      {
        if (value < 0)
        {
          value = 0;
        }

        if ((selectedItem != value) ||
            (value >= items.Count) ||
            !items[selectedItem].IsClicked)
        {
          if (value < items.Count)
          {
            selectedItem = value;
          }
          else
          {
            selectedItem = 0;
          }

          RestoreSelection();
        }
      }
    }


    public ImageListStyles ImageListStyle
    {
      get
      {
        return imageListStyle;
      }
      set
      {
        if (imageListStyle != value)
        {
          imageListStyle = value;
        }
      }
    }

    public List<UserControlImageListViewItem> Items
    {
      get
      {
        return items;
      }
    }

    /// <summary>
    /// Grows by appending tiles with a zero handle and no text, and shrinks by removing from the
    /// end.
    /// </summary>
    public int ItemCount
    {
      get
      {
        return items.Count;
      }
      set
      {
        if (items.Count != value)
        {
          while (items.Count < value)
          {
            AddListItem(new IntPtr());
          }

          while (items.Count > value)
          {
            RemoveListItem(items.Count - 1);
          }
        }
      }
    }


    /// <summary>
    /// Color.Empty is ignored and Transparent becomes White; the panel gets the same colour so the
    /// area behind the tiles matches.
    /// </summary>
    public new Color BackColor
    {
      get
      {
        return base.BackColor;
      }
      set
      {
        if ((base.BackColor != value) && (value != Color.Empty))
        {
          if (value == Color.Transparent)
          {
            value = Color.White;
          }

          base.BackColor = value;
          controlPanelShowArea.BackColor = value;
        }
      }
    }

    public Hashtable ImageHashTable
    {
      get { return imageHashTable; }
    }

    public int HasFocus
    {
      get { return hasFocus; }
      set
      {
        if (value < 0)
        {
          value = 0;
        }

        if (hasFocus != value)
        {
          hasFocus = value;
        }
      }
    }

    public bool EnableText
    {
      get { return enableText; }
      set { enableText = value; }
    }


    public UserControlImageListView() : base()
    {
      Font = Fonts.DefaultFont;
      imageHashTable = new Hashtable();

      // Example: 44 at 100 % scaling gives a 44-pixel tile.
      listViewItemWidth = DpiScale.ScaledValue(44);
      listViewItemArea = new Rectangle(0, 0, 0, 0);

      SetStyle(ControlStyles.UserPaint |
               ControlStyles.AllPaintingInWmPaint |
               ControlStyles.DoubleBuffer |
               ControlStyles.OptimizedDoubleBuffer, true);

      // Before InitializeComponent: the layout it resumes raises SizeChanged, which walks the items.
      items = new List<UserControlImageListViewItem>();

      InitializeComponent();

      // Set on the base and the panel directly, bypassing the BackColor property above.
      base.BackColor = Color.White;
      controlPanelShowArea.BackColor = Color.White;

      selectedItem = -1;
      lastPanelWidth = 0;
      currentHighlighted = null;
      moveState = MoveState.None;
      hasFocus = 0;
      enableText = true;
    }


    /// <summary>
    /// ClearListView disposes every tile and its cached bitmaps before the components are released.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ClearListView();
      }

      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

  #region List Operation

    /// <summary>
    /// Adds a ListItem to the ListView with bitmap and text.
    /// </summary>
    /// <param name="hImage">The handler of the bitmap which shuld be shown</param>
    /// <param name="transparence">represents background color of the image in the list item which should be transparent (color.empty, if no transparency is needed)</param>
    /// <param name="text">The text of the list item</param>
    public void AddListItem(IntPtr hImage)
    {
      // No transparency colour and no caption.
      AddListItem(hImage, Color.Empty, "");      
    }

    public void AddListItem(IntPtr hImage, Color transparence, string text)
    {
      UserControlImageListViewItem item = new UserControlImageListViewItem();
      // ParentView must be set first, because the ImageHandler and Text setters reach the shared
      // cache and EnableText through it. Transparence is set before ImageHandler so the cached
      // bitmap is built with it, and the size before both, as they fit the image and the caption
      // into it.
      item.ParentView       = this;
      item.Transparence     = transparence;
      item.Margin           = new System.Windows.Forms.Padding(6);
      item.Width            = listViewItemWidth;
      // SizeChanged keeps this height equal to the panel's client height.
      item.Height           = listViewItemArea.Height;        
      item.ImageHandler     = hImage;
      item.Text             = text;
      // Right is X plus Width, so the new tile follows the last one even while scrolled: X = -20
      // and Width = 88 give Left = 68.
      item.Left             = listViewItemArea.Right;
      item.Top              = 0;
      item.IsHighlighted    = false;
      // TabIndex is the position at the time of adding; removals do not renumber the other tiles.
      item.TabIndex         = items.Count;
      item.TabStop          = true;
      item.IsClicked        = false;

      item.Click           += imageListViewItem_Click;
      item.HighlightChanged+= imageListViewItem_HighlightChanged;

      Items.Add(item);


      controlPanelShowArea.Controls.Add(item);
      listViewItemArea.Width += item.Width;
      // Size.Width includes the buttons; this only shows them, and SizeChanged hides them again.
      if (listViewItemArea.Width > Size.Width)
      {
        controlButtonLeft.Visible = true;
        controlButtonRight.Visible = true;
      }      
    }

    /// <summary>
    /// Removes the ListItem at the given Index from the ListView
    /// </summary>
    /// <param name="item">The index of the ListItem that should be removed</param>     
    public void RemoveListItem(int index)
    {
      // Indexes out of range are ignored.
      if ((index >= 0) && (index < items.Count))
      {
        RemoveListItem(items[index]);
      }
    }


    /// <summary>
    /// Removes the given ListItem from the ListView
    /// </summary>
    /// <param name="item">The ListItem that should be removed</param>     
    public void RemoveListItem(UserControlImageListViewItem imageListViewItem)
    {
      // Null and foreign tiles are ignored.
      if ((imageListViewItem != null) && items.Contains(imageListViewItem))
      {
        // Removing the selected tile moves the selection to index 0 through the setter, which also
        // re-marks the clicked tile.
        if ((SelectedItem >= 0) && (SelectedItem < items.Count) && (items[SelectedItem] == imageListViewItem))
        {
          SelectedItem = 0;
        }

        // Taken before removal for the selectedItem correction below.
        int index = items.IndexOf(imageListViewItem);
        // The bitmap is disposed only when no other tile shares the handle; the key stays in the
        // table with a null value.
        if ((imageHashTable[imageListViewItem.ImageHandler] != null) &&
             (imageHashTable[imageListViewItem.ImageHandler] is Image) &&
             !items.Exists(item => item != imageListViewItem && item.ImageHandler == imageListViewItem.ImageHandler))
        {        
          ((Image) imageHashTable[imageListViewItem.ImageHandler]).Dispose();
          imageHashTable[imageListViewItem.ImageHandler] = null;
        }


        controlPanelShowArea.Controls.Remove(imageListViewItem);
        // Shrinks by the fixed tile width that AddListItem gives every tile.
        listViewItemArea.Width -= listViewItemWidth;

        imageListViewItem.Click -= imageListViewItem_Click;
        imageListViewItem.HighlightChanged -= imageListViewItem_HighlightChanged;

        if (!items.Remove(imageListViewItem))
        {
          string type = imageListViewItem.GetType().FullName;
          throw new ApplicationException("Sender: " + GetType().FullName + " Couldnt remove item: " + type);
        }
        // The selection stays on its item when one before it goes.
        if (index < selectedItem)
        {
          selectedItem--;
        }
        // The tile is disposed here, so callers must not reuse it.
        imageListViewItem.Dispose();
      }
    }

    public void ClearListView()
    {
      // Walking backwards keeps the index valid while the list shrinks; Clear then drops any keys
      // left with null values.
      for (int index = items.Count - 1; index >= 0; index--)
      {
        UserControlImageListViewItem item = items[index];
        RemoveListItem(item);
      }
      imageHashTable.Clear();
    }

    /// <summary>
    /// Restores the selected item
    /// </summary>
    public void RestoreSelection()
    {
      // Only the tile at selectedItem is marked clicked; with -1 none is.
      int index = 0;
      if (items.Count > 0)
      {
        foreach (UserControlImageListViewItem item in items)
        {
          if (index == selectedItem)
          {
            item.IsClicked = true;
          }
          else
          {
            item.IsClicked = false;
          }
          index++;
        }
      }        
    }


    /// <summary>
    /// Clears the old tile's clicked state and stores the new index; the tile sets its own
    /// IsClicked after raising Click. A tile not in the list gives index -1.
    /// </summary>
    public void ItemClick(UserControlImageListViewItem imageListViewItem)
    {
      if (selectedItem >= 0)
      {
        items[selectedItem].IsClicked = false;
      }

      selectedItem = items.IndexOf(imageListViewItem);

      if (SelectedChanged != null)
      {
        SelectedChanged.Invoke(imageListViewItem);
      }
    }

    void imageListViewItem_Click(UserControlImageListViewItem item)
    {
      // A click on the already selected tile raises nothing.
      if ((selectedItem < 0) || (items[selectedItem] != item))
      {
        ItemClick(item);
      }
    }

    #endregion

  #region Event handling

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
      base.OnPaintBackground(e);
    }

    private void imageListViewItem_HighlightChanged(UserControlImageListViewItem item)
    {
      if (item.IsHighlighted && (currentHighlighted != item))
      {
        currentHighlighted = item;
      }
    }

    private void UserControlImageListView_Leave(object sender, EventArgs e)
    {
      if (hasFocus > 0)
      {
        hasFocus--;
        // Update repaints whatever is already invalid.
        Update();
      }
    }

    private void UserControlImageListView_Enter(object sender, EventArgs e)
    {
      hasFocus++;
      Update();
    }

    /// <summary>
    /// Keeps the strip height equal to the panel, and when overflow starts or stops, toggles both
    /// buttons and lays the tiles out again. Example: strip at X = -50 and panel grown from 100 to
    /// 130 gives X = -20; a positive result is clamped to 0.
    /// </summary>
    private void UserControlImageListView_SizeChanged(object sender, EventArgs e)
    {
      if (controlPanelShowArea != null)
      {
        if (listViewItemArea.Height != controlPanelShowArea.ClientRectangle.Height)
        {
          listViewItemArea.Height = controlPanelShowArea.ClientRectangle.Height;
        }

        if (Size.Width != listViewItemArea.Width)
        {
          if (controlButtonRight != null)
          {
            // Only when the overflow state changes; otherwise the tile positions are kept.
            if (controlButtonRight.Visible != ((Size.Width < listViewItemArea.Width)))
            {
              controlButtonRight.Visible = Size.Width < listViewItemArea.Width;
              if ((controlButtonLeft != null) && (controlButtonLeft.Visible != controlButtonRight.Visible))
              {
                controlButtonLeft.Visible = controlButtonRight.Visible;
              }

              if ((controlPanelShowArea.Width < listViewItemArea.Width) && (listViewItemArea.Left != 0))
              {
                listViewItemArea.X = listViewItemArea.Left + (controlPanelShowArea.Width - lastPanelWidth);
                if (listViewItemArea.Left > 0)
                {
                  listViewItemArea.X = 0;
                }
              }
              else if (listViewItemArea.X != 0)
              {
                listViewItemArea.X = 0;
              }

              // Places the tiles edge to edge from the scroll offset.
              int curLeft = listViewItemArea.X;
              foreach (UserControlImageListViewItem item in items)
              {
                item.Left = curLeft;
                curLeft += item.Width;
              }

            }
          }
          lastPanelWidth = controlPanelShowArea.Width;
        }

      }

    }

    /// <summary>
    /// One scroll step of 10 pixels. Forwards moves the strip left until its right edge meets the
    /// panel's right edge, and backwards until its left edge is at 0. Example: panel 106, strip 132
    /// at X = -20: forwards gives -30, but -30 + 132 &lt; 106, so X becomes 106 - 132 = -26.
    /// </summary>
    private void ItemPanelMove()
    {
      bool changed = false;
      int moveToPos = 0;

      if (moveState == MoveState.Forwards)
      {
        if (listViewItemArea.Right > controlPanelShowArea.Width)
        {
          moveToPos = listViewItemArea.Left - 10;
          if ((moveToPos + listViewItemArea.Width) < controlPanelShowArea.Width)
          {
            moveToPos = controlPanelShowArea.Width - listViewItemArea.Width;
          }
          changed = true;
        }
      }
      else if (moveState == MoveState.Backwards)
      {
        if (listViewItemArea.Left < 0)
        {
          moveToPos = listViewItemArea.Left + 10;
          if (moveToPos > 0)
          {
            moveToPos = 0;
          }
          changed = true;
        }
      }

      // Rescheduled even when nothing moved, so holding a button at an end keeps polling at the
      // same rate.
      InitSetValueTime();
      if (changed)
      {
        listViewItemArea.X = moveToPos;

        foreach (UserControlImageListViewItem item in Items)
        {
          item.Invalidate();
          item.Left = moveToPos;
          moveToPos += listViewItemWidth;
        }

        // Refresh repaints at once rather than waiting for the next paint message.
        Refresh();
      }

    }

    private void controlButtonLeft_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        moveState = MoveState.Backwards;
        // Arms the step time in the future, so the first step waits one full delay after the
        // press.
        InitSetValueTime();
      }
    }

    private void controlButtonLeft_MouseUp(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        moveState = MoveState.None;
      }
    }

    private void controlButtonRight_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        moveState = MoveState.Forwards;
        InitSetValueTime();
      }
    }

    private void controlButtonRight_MouseUp(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        moveState = MoveState.None;
      }
    }

    private void InitSetValueTime()
    {
      setValueTime = DateTime.Now.AddMilliseconds(utilUI.Times.AutoScrollImageOption);
    }


    protected override void OnIdle()
    {
      base.OnIdle();

      // Runs one step per idle pass while a button is held and the delay has passed.
      if ((moveState != MoveState.None) && (setValueTime < DateTime.Now))
      {
        ItemPanelMove();
      }
    }

    #endregion

    /// <summary>
    /// The panel is added first so that, docked Fill, it takes the space left between the two
    /// edge-docked buttons.
    /// </summary>
    private void InitializeComponent()
    {
      this.controlPanelShowArea = new System.Windows.Forms.Panel();
      this.controlButtonLeft = new ControlButton();
      this.controlButtonRight = new ControlButton();
      this.SuspendLayout();
      // 
      // controlPanelShowArea
      // 
      this.controlPanelShowArea.BackColor = System.Drawing.SystemColors.Control;
      this.controlPanelShowArea.Dock = System.Windows.Forms.DockStyle.Fill;
      this.controlPanelShowArea.Location = new System.Drawing.Point(22, 0);
      this.controlPanelShowArea.Name = "controlPanelShowArea";
      this.controlPanelShowArea.Size = new System.Drawing.Size(106, 162);
      this.controlPanelShowArea.TabIndex = 0;
      // 
      // controlButtonLeft
      // 
      this.controlButtonLeft.BackColor = System.Drawing.Color.Transparent;
      this.controlButtonLeft.ButtonStyle = ButtonStyles.FlatWithoutBorders;
      this.controlButtonLeft.Dock = System.Windows.Forms.DockStyle.Left;
      this.controlButtonLeft.FlatAppearance.BorderColor = System.Drawing.Color.White;
      this.controlButtonLeft.FlatAppearance.BorderSize = 0;
      this.controlButtonLeft.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
      this.controlButtonLeft.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
      this.controlButtonLeft.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.controlButtonLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.controlButtonLeft.Image = null;
      this.controlButtonLeft.Label = "<";
      this.controlButtonLeft.Location = new System.Drawing.Point(0, 0);
      this.controlButtonLeft.Name = "controlButtonLeft";
      this.controlButtonLeft.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.controlButtonLeft.Size = new System.Drawing.Size(22, 162);
      this.controlButtonLeft.TabIndex = 4;
      this.controlButtonLeft.Text = "<";
      this.controlButtonLeft.TooltipText = "";
      this.controlButtonLeft.UseVisualStyleBackColor = false;
      this.controlButtonLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.controlButtonLeft_MouseDown);
      this.controlButtonLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(this.controlButtonLeft_MouseUp);
      // 
      // controlButtonRight
      // 
      this.controlButtonRight.BackColor = System.Drawing.Color.Transparent;
      this.controlButtonRight.ButtonStyle = ButtonStyles.FlatWithoutBorders;
      this.controlButtonRight.Dock = System.Windows.Forms.DockStyle.Right;
      this.controlButtonRight.FlatAppearance.BorderColor = System.Drawing.Color.White;
      this.controlButtonRight.FlatAppearance.BorderSize = 0;
      this.controlButtonRight.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
      this.controlButtonRight.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
      this.controlButtonRight.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.controlButtonRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.controlButtonRight.Image = null;
      this.controlButtonRight.Label = ">";
      this.controlButtonRight.Location = new System.Drawing.Point(128, 0);
      this.controlButtonRight.Name = "controlButtonRight";
      this.controlButtonRight.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.controlButtonRight.Size = new System.Drawing.Size(22, 162);
      this.controlButtonRight.TabIndex = 5;
      this.controlButtonRight.Text = ">";
      this.controlButtonRight.TooltipText = "";
      this.controlButtonRight.UseVisualStyleBackColor = false;
      this.controlButtonRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.controlButtonRight_MouseDown);
      this.controlButtonRight.MouseUp += new System.Windows.Forms.MouseEventHandler(this.controlButtonRight_MouseUp);
      // 
      // UserControlImageListView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.controlPanelShowArea);
      this.Controls.Add(this.controlButtonRight);
      this.Controls.Add(this.controlButtonLeft);
      this.Name = "UserControlImageListView";
      this.Leave += new System.EventHandler(this.UserControlImageListView_Leave);
      this.Enter += new System.EventHandler(this.UserControlImageListView_Enter);
      this.SizeChanged += new System.EventHandler(this.UserControlImageListView_SizeChanged);
      this.ResumeLayout(false);

    }

  }

}
