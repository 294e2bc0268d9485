#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using utilUIDotNet.UserControls;
using CutilDotNet.Util;

#endregion Using Directives

namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// Klasse für ItemData 
    /// </summary>
    public class UserControlElementItemData
    {
        #region internal (nur aus dieser Assembly sichtbar)

        #endregion internal (nur aus dieser Assembly sichtbar)


        #region private, protected, Methoden


        // Parent Control
        private object parent;

        // UserControlElementItem 
        private UserControlElementItem control;

        // Temporary position of this item (valid only during drawing)
        private System.Drawing.Point location;

        // Temporary size of this item (valid only during drawing)
        private System.Drawing.Size size;

        // Background style
        private BackgroundStyle background;

        // data version 
        private uint dataVersion;

        // List for texts
        private List<TextItem> textList;

        // List for images
        private List<ImageItem> imageList;

        // List for vertical splitters 
        private List<VSplitter> vSplitterList;

        // List for horizontal splitters  
        private List<HSplitter> hSplitterList;

        // handle of this data
        private uint dataHandle;

        // bool variable that item is selectable
        private bool selectable;

        // bool variable that item is selected
        private bool selected;

        // flags if item can be highlighted
        private bool highlightable;

        // flags if item is highlighted
        private bool highlighted;

        // ElementItemDataCollection type variable to store subitems
        private UserControlElementItemDataSubItemCollection subItems;

        // enabled flag
        private bool enabled;

        // index of list item to drag
        private int dragImageItem;

        /// <summary>
        /// When false, TextItem.MeasuredWidth returns the set Width instead of measuring.
        /// </summary>
        private bool isMeasuringText;

        /// <summary>
        /// Number of text items currently in edit mode.
        /// </summary>
        private int editMode;

        /// <summary>
        /// Returns a String that represents the current ItemData
        /// </summary>
        /// <returns>A String that represents the current ItemData</returns>
        public override string ToString()
        {
            // Example: handle 7, version 2 and texts "a" and "b" give ":Handle=7 Version=2
            // Selected=0 Visible=0 a, b". A comma follows only a non-empty text, so "a", "", "b"
            // gives " a,  b".
            string stringRepresentation = "";
            int initLen = 0;

            stringRepresentation = ":Handle=" + this.dataHandle.ToString();
            stringRepresentation = stringRepresentation + " Version=" + this.dataVersion.ToString();
            stringRepresentation = stringRepresentation + " Selected=" + (this.selected ? "1" : "0");
            stringRepresentation = stringRepresentation + " Visible=" + (this.Visible ? "1" : "0");

            initLen = stringRepresentation.Length;

            for (int i = 0; i < this.TextCount; i++)
            {
                if (i > 0)
                {
                    if (!string.IsNullOrEmpty(this.GetTextItem(i - 1).Text))
                    {
                        stringRepresentation += ",";
                    }
                }
                stringRepresentation = stringRepresentation + " " + this.GetTextItem(i).Text;
            }

            // The default type name is appended only when there are no text items at all. Empty
            // texts still add spaces.
            if (initLen == stringRepresentation.Length)
            {
                stringRepresentation = stringRepresentation + " (" + base.ToString() + ") ";
            }

            return stringRepresentation;
        }

        /// <summary>
        /// Parent Control
        /// </summary>
        public object Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        /// <summary>
        /// Windows Forms UserControl for display item data 
        /// </summary>
        public UserControlElementItem Control
        {
            get { return this.control; }
            set { this.control = value; }
        }

        /// <summary>
        /// Temporary position of this item (valid only during drawing)
        /// </summary>
        public System.Drawing.Point Location
        {
            get { return this.location; }
            set { this.location = value; }
        }

        /// <summary>
        /// Temporary size of this item (valid only during drawing)
        /// </summary>
        public System.Drawing.Size Size
        {
            get { return this.size; }
            set { this.size = value; }
        }



        /// <summary>
        /// true if attached control exists and visible, or set control visible
        /// else false/deleted
        /// 
        /// </summary>
        public bool Visible
        {
            get { return (this.Control != null) && this.Control.Visible; }
            set
            {
                // Nothing happens when the state already matches. The getter counts an item
                // without a control as hidden.
                if (value != this.Visible)
                {
                    // set only if changed
                    if (this.Parent != null)
                    {
                        if (value)
                        {
                            // Items whose parent is the list element go through
                            // MakeControlVisible, which can reuse a pooled control.
                            if (this.Parent is UserControlElement)
                            {
                                this.MakeControlVisible();

                                // check Control.Controls.count == this.SubItems.Count
                                int cnt = 0;
                                // Consistency check only: every subitem must have produced one
                                // UserControlElementItem child. A mismatch is traced, not
                                // corrected.
                                foreach (Control c in this.Control.Controls)
                                {
                                    if (c is UserControlElementItem)
                                    {
                                        cnt++;
                                    }
                                }
                                if (cnt != this.SubItems.Count)
                                {
                                    InternalTrace.Error("AssignSubControls failed");
                                }
                            }
                            else if (this.Control != null)
                            {
                                // Subitems only show an existing control. They get one through
                                // their parent's CreateSubControlVisible.
                                this.Control.Visible = true;
                                return;
                            }
                        }
                        else
                        {
                            if (this.Control != null)
                            {
                                // add me to free controls, and exit
                                if ((this.Parent is UserControlElement) && (!this.Control.IsFree) && (this.ParentElement != null))
                                {
                                    // A hidden top-level item keeps its control but enters the
                                    // free list, so the control can be handed to another item
                                    // later. Controls already marked free are not added twice.
                                    this.ParentElement.FreeControlList.Add(this);
                                }

                                if (this.Control != null)
                                {
                                    this.Control.Visible = false;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a parent nothing changes, not even the control's visibility.
                        InternalTrace.Error("itemData has no parent");
                    }
                }
            }
        }
        /// <summary>
        /// Gives a top-level item a shown control: one taken back from FreeControlList, or a new
        /// one attached to the element together with controls for all subitems.
        /// </summary>
        private void MakeControlVisible()
        {
            if (this.Control == null)
            {
                // A new control is built only when FreeControlList.Get(this) returns false.
                if ((this.ParentElement != null) && (!this.ParentElement.FreeControlList.Get(this)))
                {
                    // Counts each control created for the element.
                    this.ParentElement.IncControlCount();

                    this.Control = this.GenerateControl();
                    // The item data is bound before the control is added to the element.
                    this.Control.SetItemData(this);

                    // add
                    if (this.Control.Parent == null)
                    {
                        if (this.Parent is UserControlElement)
                        {
                            ((UserControlElement)this.Parent).Controls.Add(this.Control);
                        }
                        else
                        {

                            InternalTrace.Error("invalid parent type");
                        }
                    }
                    else
                    {
                        InternalTrace.Error("parent is not null");
                    }

                    // switch on subitems / assign
                    foreach (UserControlElementItemData subItemData in this.SubItems)
                    {
                        // Subitems are created after this control exists, because each one adds
                        // its own control into this.Control.Controls.
                        subItemData.CreateSubControlVisible();
                    }

                    // check Control.Controls.count == this.SubItems.Count
                    int cnt = 0;
                    foreach (Control c in this.Control.Controls)
                    {
                        if (c is UserControlElementItem)
                        {
                            cnt++;
                        }
                    }

                    if (cnt != this.SubItems.Count)
                    {
                        InternalTrace.Error("AssignSubControls failed");
                    }
                }
            }
            else
            {
                if ((this.Control.IsFree) && (this.ParentElement != null))
                {
                    // A pooled control of this item leaves the free list before it is shown, so it
                    // is not handed out again while visible.
                    this.ParentElement.FreeControlList.Remove(this);
                }
            }
            this.Control.Visible = true;
        }

        /// <summary>
        /// Always creates a new control, without pooling, and recurses depth-first. The parent item
        /// data must already have a control.
        /// </summary>
        internal void CreateSubControlVisible()
        {
            this.Control = this.GenerateControl();
            this.Control.SetItemData(this);

            // add
            if (this.Control.Parent == null)
            {
                if (this.parent is UserControlElementItemData)
                {
                    ((UserControlElementItemData)this.parent).Control.Controls.Add(this.Control);
                }
                else
                {
                    InternalTrace.Error("invalid parent type");
                }
            }

            // visible
            this.Control.Visible = true;

            // switch on subitems / assign
            foreach (UserControlElementItemData subItemData in this.SubItems)
            {
                subItemData.CreateSubControlVisible();
            }
        }

        /// <summary>
        /// handle of the item data 
        /// </summary>
        public uint DataHandle
        {
            get { return this.dataHandle; }
            set { this.dataHandle = value; }
        }

        /// <summary>
        /// version of the item
        /// </summary>
        public uint DataVersion
        {
            get { return this.dataVersion; }
            set { this.dataVersion = value; }
        }

        /// <summary>
        /// the background style of the item
        /// </summary>
        public BackgroundStyle Background
        {
            get { return this.background; }
            set { this.background = value; }
        }

        /// <summary>
        /// counts the texts in the itemdata 
        /// </summary>
        public int TextCount
        {
            get
            {
                if (this.textList == null)
                    return 0;
                else
                    return this.textList.Count;
            }
            // Setting 0 drops the list. Growing appends new default TextItems and shrinking
            // removes from the end, so items below the new count keep their index and content.
            set
            {
                if (value == 0)
                {
                    // clear all items 
                    if (this.textList != null)
                    {
                        this.textList.Clear();
                    }
                    this.textList = null;
                    return;
                }
                if (this.textList == null)
                {
                    this.textList = new List<TextItem>();
                }
                while (value > this.textList.Count)
                {
                    this.textList.Add(new TextItem(this));
                }
                while (value < this.textList.Count)
                {
                    this.textList.RemoveAt(this.textList.Count - 1);
                }
                return;
            }
        }

        /// <summary>
        /// Get Text Item form Item data
        /// </summary>
        public TextItem GetTextItem(int index)
        {
            // Needs TextCount > 0; the list is null otherwise.
            return this.textList[index];
        }

        /// <summary>
        /// Get index of textItem
        /// </summary>
        public int GetTextItemIndex(TextItem textItem)
        {
            return this.textList.IndexOf(textItem);
        }

        /// <summary>
        /// counts the splitter in the itemdata 
        /// </summary>
        public int VSplitterCount
        {
            get
            {
                if (this.vSplitterList == null)
                    return 0;
                else
                    return this.vSplitterList.Count;
            }
            set
            {
                if (value == 0)
                {
                    if (this.vSplitterList != null)
                    {
                        this.vSplitterList.Clear();
                    }
                    this.vSplitterList = null;
                    return;
                }
                if (this.vSplitterList == null)
                {
                    this.vSplitterList = new List<VSplitter>();
                }
                while (value > this.vSplitterList.Count)
                {
                    this.vSplitterList.Add(new VSplitter(this));
                }
                while (value < this.vSplitterList.Count)
                {
                    this.vSplitterList.RemoveAt(this.vSplitterList.Count - 1);
                }
                return;
            }
        }
        /// <summary>
        /// Get VSplitterItem form Item data
        /// </summary>
        public VSplitter GetVSplitterItem(int index)
        {
            // Needs VSplitterCount > 0; the list is null otherwise.
            return this.vSplitterList[index];
        }
        /// <summary>
        /// counts the splitter in the itemdata 
        /// </summary>
        public int HSplitterCount
        {
            get
            {
                if (this.hSplitterList == null)
                    return 0;
                else
                    return this.hSplitterList.Count;
            }
            set
            {
                if (value == 0)
                {
                    if (this.hSplitterList != null)
                    {
                        this.hSplitterList.Clear();
                    }
                    this.hSplitterList = null;
                    return;
                }
                if (this.hSplitterList == null)
                {
                    this.hSplitterList = new List<HSplitter>();
                }
                while (value > this.hSplitterList.Count)
                {
                    this.hSplitterList.Add(new HSplitter(this));
                }
                while (value < this.hSplitterList.Count)
                {
                    this.hSplitterList.RemoveAt(this.hSplitterList.Count - 1);
                }
                return;
            }
        }
        /// <summary>
        /// Get HSplitterItem form Item data with index
        /// </summary>
        public HSplitter GetHSplitterItem(int index)
        {
            return this.hSplitterList[index];
        }

        /// <summary>
        /// counts the images in the itemdata 
        /// </summary>
        public int ImageCount
        {
            get
            {
                if (this.imageList == null)
                    return 0;
                else
                    return this.imageList.Count;
            }
            set
            {
                if (value == 0)
                {
                    if (this.imageList != null)
                        this.imageList.Clear();
                    this.imageList = null;
                    return;
                }
                if (this.imageList == null)
                    this.imageList = new List<ImageItem>();
                while (value > this.imageList.Count)
                {
                    this.imageList.Add(new ImageItem(this));
                    // Unlike texts and splitters, each new image gets a version and sends an
                    // item-changed notification right away.
                    this.imageList[this.imageList.Count - 1].IncVersion();
                }
                while (value < this.imageList.Count)
                {
                    this.imageList.RemoveAt(this.imageList.Count - 1);
                }
                return;
            }
        }
        /// <summary>
        /// Get ImageItem form Item data with index
        /// </summary>
        public ImageItem GetImageItem(int index)
        {
            // Null for an item without images. An index beyond ImageCount still throws.
            if (this.imageList == null)
            {
                return null;
            }
            return this.imageList[index];
        }
        /// <summary>
        /// Get Index form Item data with ImageItem
        /// </summary>
        public int GetImageItemIndex(ImageItem imageItem)
        {
            // -1 when not found. Needs ImageCount > 0.
            return this.imageList.IndexOf(imageItem);
        }

        /// <summary>
        /// true, if item in update mode, possible only, when parent showed 
        /// </summary>
        public bool Updating
        {
            // false outside a list element.
            get { return (this.ParentElement != null) && this.ParentElement.Updating; }
        }

        public bool Highlightable
        {
            get { return this.highlightable; }
            set { this.highlightable = value; }
        }

        public bool Highlighted
        {
            get { return this.highlighted; }
            set
            {
                // Ignored while Highlightable is false. That is the default until it is set or
                // SetEmphasizable(true) is called.
                if ((this.highlighted != value) && (this.highlightable))
                {
                    // set only if changed
                    this.highlighted = value;
                    if (this.ParentElement != null)
                    {
                        this.ParentElement.NotifyUpdate(new UserControlElement.NotifyUpdateHighlighted(this));
                    }
                }
            }
        }

        /// <summary>
        /// selectable property
        /// </summary>
        public bool Selectable
        {
            // Also false until layout has given the item a positive height, so an item that was
            // never drawn cannot be selected.
            get { return (this.selectable && this.enabled) && (this.size.Height > 0); }
            set
            {
                // Inside an update the flag changes directly. Outside, only the parent's
                // CallbackUpdateSelectable is called and the field here stays as it is.
                if (this.Updating)
                {
                    // set only if changed
                    if (this.selectable != value)
                    {
                        this.selectable = value;
                        if (this.ParentElement != null)
                        {
                            this.ParentElement.NotifyUpdate(new UserControlElement.NotifyUpdateSelectable(this));
                        }
                    }
                }
                else
                {
                    // not in update, special for a callback
                    if (this.ParentElement != null)
                    {
                        this.ParentElement.CallbackUpdateSelectable(this, value);
                    }
                }

            }
        }

        /// <summary>
        /// selected property 
        /// </summary>
        public bool Selected
        {
            get { return this.selected; }
            set
            {
                // Valid only inside an update of the parent; otherwise the call is traced and
                // ignored.
                if (this.Updating)
                {
                    if (this.ParentElement != null)
                    {
                        this.selected = value;
                        if (this.selected)
                        {
                            // A selected item drops its highlight.
                            this.Highlighted = false;
                        }

                        // Notifies even when the value did not change.
                        this.ParentElement.NotifyUpdate(new UserControlElement.NotifyUpdateSelected(this));
                    }
                }
                else
                {
                    InternalTrace.Error("call this function only while Update");
                }
            }
        }

        /// <summary>
        /// returns true if mulitselect is enabled
        /// </summary>
        public bool MulitSelect
        {
            // false outside a list element.
            get { return (this.ParentElement != null) && this.ParentElement.MultiSelect; }
        }

        /// <summary>
        /// returns its parent UserControlElement
        /// </summary>
        public UserControlElement ParentElement
        {
            get
            {
                // Walks up through nested item data (subitems) to the owning list element. Any
                // other parent type or a missing parent gives null, which makes most operations
                // here do nothing.
                object p = this.parent;
                while (p != null)
                {
                    if (p is UserControlElementItemData)
                        p = ((UserControlElementItemData)p).Parent;
                    else
                        if (p is UserControlElement)
                            return (UserControlElement)p;
                        else
                            break;
                }
                return null;
            }
        }

        /// <summary>
        /// returns the collection of subitems
        /// </summary>
        public UserControlElementItemDataSubItemCollection SubItems
        {
            get { return this.subItems; }
        }

        // all items can provide a control, override this function to provisde a specific control
        // GetControlType must be overridden if a type is returned (it is not default)
        internal string ControlTypeName
        {
            get { return this.GetControlType(); }
        }

        void GetFullControlTypeName(ref string fullControlName)
        {
            // Preorder, each name followed by a dot. An item with two default subitems gives
            // "UserControlElementItem.UserControlElementItem.UserControlElementItem.".
            fullControlName = fullControlName + this.ControlTypeName + ".";
            foreach (UserControlElementItemData subitemdata in this.SubItems)
            {
                subitemdata.GetFullControlTypeName(ref fullControlName);
            }
        }

        /// <summary>
        /// returns control type name or resource name
        /// </summary>
        public string FullControlTypeName
        {
            get
            {
                string name = "";
                this.GetFullControlTypeName(ref name);
                return name;
            }
        }

        /// <summary>
        /// Enabled Property
        /// </summary>
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                // set only if changed
                if (this.enabled != value)
                {
                    this.enabled = value;
                    this.EnableItem();
                }
            }
        }

        /// <summary>
        /// Enables the item, overridable to do own changes. 
        /// Background is changed by default
        /// </summary>
        protected virtual void EnableItem()
        {
            // Overwrites Background, so a custom background is replaced whenever Enabled changes.
            if (this.enabled)
            {
                this.background = BackgroundStyle.ActiveItem;
            }
            else
            {
                this.background = BackgroundStyle.InActiveItem;
            }
        }

        /// <summary>
        /// provides a ToolTip Interface
        /// </summary>
        public UserControlElement.ToolTipData ToolTip
        {
            get
            {
                if (this.ParentElement != null)
                {
                    // Shared tooltip data of the list element, or null without one.
                    return this.ParentElement.ToolTipItemData;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// the index item if an icon-item should be dragged only
        /// </summary>
        public int DragImageItem
        {
            get { return this.dragImageItem; }
            set { this.dragImageItem = value; }
        }

        /// <summary>
        /// returns true if completely visible
        /// </summary>
        public bool IsFullyVisible
        {
            get
            {
                if ((this.ParentElement == null) || (!this.Visible))
                {
                    return false;
                }
                if (this.Location.Y >= 0)
                {
                    // Strict check: Y 10 and height 20 in a display rectangle ending at 30 end at 30
                    // and do not count as fully visible; height 19 would.
                    if (this.Size.Height > 0)
                    {
                        // it should end above the display rectangle's bottom
                        if ((this.Location.Y + this.Size.Height) < this.ParentElement.DisplayRectangle.Bottom)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool IsMeasuringText
        {
            get { return this.isMeasuringText; }
            set { this.isMeasuringText = value; }
        }

        /// <summary>
        /// returns true, if one text item inside is in edit mode
        /// </summary>
        public virtual bool EditMode
        {
            // Counter of text items in edit mode. BeginEdit and EndEdit must stay paired, or the
            // item keeps reporting edit mode.
            get { return this.editMode > 0; }
        }

        /// <summary>
        /// only internal
        /// </summary>
        internal bool EditModeInc
        {
            // true increments and false decrements, with no lower bound.
            set
            {
                if (value)
                    this.editMode++;
                else
                    this.editMode--;
            }
        }


        #endregion private, protected, Methoden
        #region public, Methoden

        /// <summary>
        /// constructor (stocks)
        /// </summary>
        public UserControlElementItemData()
        {
            // Text measuring is on by default.
            this.isMeasuringText = true;
            // parent control 
            this.parent = null;

            // version of > init
            this.dataVersion = 0;

            // no texts available
            this.textList = null;

            // no images available
            this.imageList = null;

            // default background 
            this.background = BackgroundStyle.ActiveItem;

            // selectable default value
            this.selectable = true;

            // selected default value
            this.selected = false;

            // create a new Subitem type variable
            this.subItems = new UserControlElementItemDataSubItemCollection(this);
            this.enabled = true;
            // -1 means no single image item is dragged.
            this.dragImageItem = -1;

            this.editMode = 0;
        }

        /// <summary>
        /// do selection and fire callback  
        /// </summary>
        internal void SetSelection(bool sendCallback, bool selected, UserControlElementItem.SelectedChangedEventArgs.States state, UserControlElementItem.ModifierKeyState modifier)
        {
            // Overload with an empty range list, so LastItem becomes this item.
            this.SetSelection(sendCallback, selected, state, modifier, new List<UserControlElementItemData>());
        }

        /// <summary>
        /// do selection and fire callback  
        /// </summary>
        internal void SetSelection(bool sendCallback, bool selected, UserControlElementItem.SelectedChangedEventArgs.States state, UserControlElementItem.ModifierKeyState modifier, List<UserControlElementItemData>  listData)
        {
            // Items that are not selectable (flag off, disabled or zero drawn height) and items
            // outside a list element are ignored without any callback.
            if ((!this.Selectable) || this.ParentElement == null)
            {
                return;
            }

            // Anchor and cursor are updated before the change check, so reselecting an already
            // selected item still moves them.
            if (this.ParentElement.SelectedItems != null)
            {
                // set the selection anchor for shift selection
                // do this also for non selected item, that multiitem selected deselects some single items
                if (selected)
                {
                    UserControlElementItemDataSelectedCollection selectedItems = this.ParentElement.SelectedItems;
                    // SelectedItems ist in diesem Fall immer != Null
                    if ((selectedItems.Count == 0) || (!UserControlElementItem.ModifierKeyEventArgs.ModifierIsShift(modifier)))
                    {
                        // The anchor moves on a selection without Shift, or when nothing is
                        // selected yet. A Shift selection keeps the existing anchor so the range
                        // can grow or shrink around it.
                        selectedItems.FirstItem = this;
                    }

                    // set the last item 
                    if (listData != null && listData.Count > 0)
                    {
                       // LastItem is the cursor used by keyboard navigation. For a range call it
                       // is the last entry of listData, otherwise this item.
                       selectedItems.LastItem = listData[listData.Count - 1];
                    }
                    else
                    {
                        selectedItems.LastItem = this;
                    }
                }
            }

            //  only if selection changed
            if (this.selected != selected)
            {
                // The field is written before CallbackUpdateSelected so the parent sees the new
                // state when it syncs the collection.
                this.selected = selected;

                if (listData.Count < 1)
                {
                    this.selected = selected;
                }

                // parent must sync the collection
                this.ParentElement.CallbackUpdateSelected(this, selected);
                // Enabled items send SelectedChanged, disabled ones SelectedChangedAndDisabled.
                // Both need sendCallback and an existing control, so items without a control never
                // report.
                if (this.Enabled && (sendCallback) && (this.Control != null))
                {
                    // create a callback 
                    this.Control.Callback(new UserControlElementItem.SelectedChangedEventArgs(ParentElement, selected, state, modifier, listData));
                }
                else
                {
                    if ((!this.Enabled && (sendCallback)) && (this.Control != null))
                    {
                        // create a callback 
                        this.Control.Callback(new UserControlElementItem.SelectedChangedAndDisabledEventArgs(ParentElement, selected, state, modifier, listData));
                    }
                }
            }
            else
            {
                // send only update
                if ((sendCallback) && (this.Control != null))
                {
                    // An unchanged state still reports SelectedUpdated when asked, without
                    // listData.
                    this.Control.Callback(new UserControlElementItem.SelectedUpdatedEventArgs(this.ParentElement, selected, state, modifier));
                }
            }
        }

        /// <summary>
        /// selects the item without handling shift and control key 
        /// </summary>
        public void SelectItemNow()
        {
            if (this.Selectable && this.ParentElement != null)
            {
                // Selects this item alone regardless of modifier keys and syncs at once.
                // Unselectable items are left as they are.
                this.ParentElement.SelectedItems.RemoveAllExcept(this, UserControlElementItem.SelectedChangedEventArgs.States.None, UserControlElementItem.ModifierKeyState.None);
                this.ParentElement.SynchronizeNow();

            }
        }

        /// <summary>
        /// sets the emphasize
        /// </summary>
        /// <param name="selectable"> marks the item if true, else it fades the item out</param>
        public void SetEmphasizable(bool selectable)
        {
            // Writes the raw flags: no notification and no Updating check, and the Selected and
            // Highlighted states stay as they are.
            this.selectable = selectable;
            this.highlightable = selectable;
        }

        /// <summary>
        /// restors the item, doesnt notify
        /// </summary>
        public virtual void RestoreItem(bool save)
        {
            if (this.textList != null)
            {
                // Ends every open text edit, saving or discarding per the argument. The callbacks
                // of EndEdit still fire.
                foreach (TextItem item in this.textList)
                {
                    if (item.EditMode)
                    {
                        item.EndEdit(save);
                    }
                }
            }
        }

        #region control type and create

        #endregion control type and create

        #region load and show.

        #endregion load and show.

        #region Neuinitialisierung der benötigten Ressourcen

        #endregion Neuinitialisierung der benötigten Ressourcen
        #endregion public, Methoden

        /// <summary>
        /// returns the control type as string
        /// </summary>
        protected virtual string GetControlType()
        {
            return typeof(UserControlElementItem).Name;
        }

        /// <summary>
        /// create an control for an element item data 
        /// </summary>
        protected virtual UserControlElementItem GenerateControl()
        {
            return new UserControlElementItem();
        }

        /// <summary>
        /// updates the control
        /// </summary>
        protected virtual void LoadControl()
        {
            // Visible implies an existing control, so control is not null below.
            if (this.Visible)
            {
                this.control.InternalUpdateControl();
            }
        }
        /// <summary>
        /// per se not static, use MakeVisible
        /// </summary>
        public void Refresh()
        {
            if (this.Visible)
            {
                this.LoadControl();
            }
        }

        /// <summary>
        /// per se not static, use MakeVisible
        /// </summary>
        public void Update()
        {
            if (this.Visible)
            {
                this.control.Update();
            }
        }

        /// <summary>
        /// send a callback
        /// </summary>
        public bool Callback(ElementCallbackArgs args)
        {
            // false without a parent element.
            return (this.ParentElement != null) && this.ParentElement.Callback(this, args);
        }

        /// <summary>
        /// make this item visible
        /// </summary>
        public void MakeVisible()
        {
            if (this.ParentElement != null)
            {
                this.ParentElement.MakeVisible(this, MoveItem.Normal);
            }
        }

        /// <summary>
        /// select multiple items, range from old selected item to this item 
        /// </summary>
        /// <param name="modifier">key modifier</param>
        public void SelectMultiItems(UserControlElementItem.ModifierKeyState modifier)
        {
            
            // Range selection from the anchor (SelectedItems.FirstItem, or this item when no
            // anchor is set) to this item. Each round steps one item backward and one item
            // forward, so the nearer direction wins. It relies on GetPrevItem and GetNextItem
            // overrides. The base versions return null, and then only the case anchor == this
            // selects anything.
            const int NOT_FOUND = 0;
            // FOUND_DOWN means this item was reached through GetPrevItem, FOUND_UP that it was
            // reached through GetNextItem.
            const int FOUND_DOWN = 1; 
            const int FOUND_UP = 2;
            const int FOUND_NOTHING = -1;
            
            int flag = NOT_FOUND;
            bool previtem_isbegin = false;
            bool nextitem_isend = false;
            
            // liste für die Items herab
            List<UserControlElementItemData> prevItemList = new List<UserControlElementItemData>();
            // Liste für die Items hinauf
            List<UserControlElementItemData> nextItemList = new List<UserControlElementItemData>();

            // With no parent element or an empty selection nothing is selected here.
            var sel = this.ParentElement != null ? this.ParentElement.SelectedItems : null;
            if ((sel != null) && (sel.Count > 0))
            {
                // get the first item of the selection itemList.
                UserControlElementItemData UserControlElementItemDataListItem = sel.FirstItem != null? sel.FirstItem : this;
                // add first item in both list
                prevItemList.Add(UserControlElementItemDataListItem);
                // Both lists start with the anchor, so the anchor is always part of the selected
                // range.
                nextItemList.Add(UserControlElementItemDataListItem);

                // When the anchor is this item, the range is just this item.
                if (UserControlElementItemDataListItem == this)
                {
                    flag = FOUND_DOWN;
                }

                // erster Backward item
                while (flag == NOT_FOUND)
                {
                    // check for prev items
                    if (!previtem_isbegin)
                    {
                        // holt das prev-item des aktuelles Items
                        prevItemList[prevItemList.Count - 1].GetPrevItem(false, true, out UserControlElementItemDataListItem);
                        if (UserControlElementItemDataListItem != null)
                        {
                            prevItemList.Add(UserControlElementItemDataListItem);
                            // prevItem is the last item to select
                            if (UserControlElementItemDataListItem == this)
                            {
                                flag = FOUND_DOWN;
                            }
                        }
                        else
                        {
                            // no more backward item available
                            previtem_isbegin = true;
                        }
                    }

                    // check for next items
                    if (flag == NOT_FOUND)
                    {
                        if (!nextitem_isend)
                        {
                            // holt das nächste Item
                            nextItemList[nextItemList.Count - 1].GetNextItem(false, true, out UserControlElementItemDataListItem);
                            if (UserControlElementItemDataListItem != null)
                            {
                                nextItemList.Add(UserControlElementItemDataListItem);
                                // nextItem is the last item to select
                                if (UserControlElementItemDataListItem == this)
                                {
                                    flag = FOUND_UP;
                                }
                            }
                            else
                            {
                                // no more next item available
                                nextitem_isend = true;
                            }
                        }
                    }
                    // Both directions ran out without meeting this item, so the selection stays
                    // unchanged.
                    if ((flag == NOT_FOUND) && (nextitem_isend == true) && (previtem_isbegin == true))
                    {
                        // continue loop if one of both doesnt found the item
                        flag = FOUND_NOTHING;
                        break;
                    }
                }

                // select all inbetween or move only
                bool sendCallback = false;
                bool selected = false;
                // Example: anchor on row 5 and this item on row 2 give prevItemList [5, 4, 3, 2].
                // Rows 5 to 2 are selected in that order.
                if (flag == FOUND_DOWN)
                {
                    // deselect all items 
                    if ((UserControlElementItem.ModifierKeyEventArgs.ModifierIsNone(modifier)) || (!UserControlElementItem.ModifierKeyEventArgs.ModifierIsCtrl(modifier)))
                    {
                        // The condition holds whenever Ctrl is not part of the modifier. Only Ctrl
                        // keeps the previous selection and adds the range to it.
                        sel.Clear(); 
                    }

                    foreach (UserControlElementItemData lastselitems in prevItemList)
                    {
                        // Only the end of the range (this item) sends a callback. The other items
                        // are selected silently.
                        sendCallback = (prevItemList[prevItemList.Count - 1] == lastselitems);
                        selected = true;
                        // The first call runs on the anchor itself, so FirstItem stays on the
                        // anchor whether or not Shift protects it.
                        lastselitems.SetSelection(sendCallback, selected, UserControlElementItem.SelectedChangedEventArgs.States.MouseButtonLeft, modifier);
                    }
                }

                // select all inbetween or move only
                if (flag == FOUND_UP)
                {
                    // deselect all items 
                    if ((UserControlElementItem.ModifierKeyEventArgs.ModifierIsNone(modifier)) || (!UserControlElementItem.ModifierKeyEventArgs.ModifierIsCtrl(modifier)))
                    {
                        sel.Clear();
                    }

                    // Mirror case for a range reached through GetNextItem, again with the callback
                    // only from this item.
                    foreach (UserControlElementItemData lastselitems in nextItemList)
                    {
                        sendCallback = (nextItemList[nextItemList.Count - 1] == lastselitems);
                        selected = true;
                        lastselitems.SetSelection(sendCallback, selected, UserControlElementItem.SelectedChangedEventArgs.States.MouseButtonLeft, modifier);
                    }
                }
            }
        }

        /// <summary>
        /// virtuelle Methode zur Selektionsänderung nach dem Drücken einer Tastaturinteraktion 
        /// </summary>
        internal virtual void ChgSelectionOnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            
            // selektierte Item-Variable
            UserControlElementItemData selecteditem;
            // item-Variable hilfsweise für das aktuell zu selektierende Item   
            UserControlElementItemData itemDataItem = null;

            // Keys already handled elsewhere and every Alt combination are left alone.
            if ((this.ParentElement == null) || (this.ParentElement.SelectedItems == null) || (e.Handled) || (e.Alt))
            {
                return;
            }

            UserControlElementItemDataSelectedCollection sel = this.ParentElement.SelectedItems;
            // LastItem is the keyboard cursor; FirstItem is the shift anchor.
            selecteditem = sel.LastItem;

            UserControlElementItem.ModifierKeyState modifier = UserControlElementItem.ModifierKeyEventArgs.GetModifier(e.Modifiers);
            bool atEnd = false;
            // Without MultiSelect every modifier is dropped, so Shift and Ctrl act like plain keys
            // and Ctrl plus a letter also reaches NavigateToItem below.
            if (!MulitSelect)
                modifier = UserControlElementItem.ModifierKeyState.None;

            switch (e.KeyCode)
            {
                // move the selection to the next item in the list
                case Keys.Down:
                    {
                        // Up and Down need a cursor item that currently has a control.
                        if ((selecteditem == null) || (selecteditem.Control == null))
                        {
                            break;
                        }

                        selecteditem.GetNextItem(false, true, out itemDataItem);
                        if (itemDataItem != null)
                        {
                            // first redo the last item 
                            if (selecteditem.Selected && itemDataItem.Selectable)
                            {
                                // do a selection for the last item, if it is selectable
                                // and a non multiselect description 
                                if (modifier == UserControlElementItem.ModifierKeyState.None)
                                {
                                    // Plain arrow key: the single selection moves to the
                                    // neighbour.
                                    sel.Clear();
                                }
                                else if (itemDataItem.Selected)
                                {
                                    // With a modifier, stepping onto an already selected neighbour
                                    // deselects the item being left, so moving back over a Shift
                                    // range shrinks it.
                                    sel.Remove(selecteditem);
                                }
                            }

                            // then select this one, if it is selectable (item 2) and if shift isn't pressed
                            itemDataItem.SetSelection(true, true,
                                UserControlElementItem.SelectedChangedEventArgs.States.ButtonDown,
                                modifier);

                            itemDataItem.MakeVisible();
                            this.ParentElement.SynchronizeNow(); // if it hung up, then they invalidated only 
                        }
                        // Handled is set even at the end of the list, where nothing moved.
                        e.Handled = true;
                        break;
                    }
                // move the selection to the previous item in the list
                case Keys.Up:
                    {
                        if ((selecteditem == null) || (selecteditem.Control == null))

                        {
                            break;
                        }

                        selecteditem.GetPrevItem(false, true, out itemDataItem);
                        if (itemDataItem != null)
                        {
                            if (selecteditem.Selected && itemDataItem.Selectable)
                            {
                                // do a selection for the last item, if it is selectable
                                // and a non multiselect
                                if (modifier == UserControlElementItem.ModifierKeyState.None)
                                {
                                    sel.Clear();
                                }
                                else if (itemDataItem.Selected)
                                {
                                    sel.Remove(selecteditem);
                                }

                            }
                            // now select this one, if it is selectable
                            // and if shift isnt pressed
                            itemDataItem.SetSelection(true, true,
                                UserControlElementItem.SelectedChangedEventArgs.States.ButtonUp,
                                modifier);

                            itemDataItem.MakeVisible();
                            this.ParentElement.SynchronizeNow();
                        }
                        e.Handled = true;
                        break;
                    }
                // move the selection to the first item visible in the list 
                case Keys.Prior:
                    {

                        // Page Up: an off-screen cursor is first scrolled to the bottom so the
                        // page is taken from its position.
                        if ((selecteditem != null) && (!selecteditem.Visible))
                        {
                            this.ParentElement.MakeVisible(selecteditem, MoveItem.Bottom);
                        }

                        UserControlElementItemData item = this.ParentElement.FirstVisibleItemFrom(selecteditem, out atEnd);

                        if (item != null)
                        {
                            // search next visible item, there must one
                            if (!atEnd && item == selecteditem)
                            {
                                // When the cursor already is the first visible item and
                                // atEnd is false, it is scrolled to the bottom and the new first
                                // visible item is taken, so each Page Up moves one page.
                                this.ParentElement.MakeVisible(item, MoveItem.Bottom);
                                item = this.ParentElement.FirstVisibleItemFrom(item, out atEnd);
                            }

                            if (item != null)
                            {

                                // now select this one, if it is selectable
                                // and if shift isnt pressed
                                UserControlElementItemData start = sel.FirstItem;
                                // The selection is rebuilt from scratch on every page step.
                                this.ParentElement.SelectedItems.Clear();
                                if ((modifier == UserControlElementItem.ModifierKeyState.Shift) && (start != null))
                                {
                                    // With Shift and an anchor, items from the anchor walking
                                    // backward are selected silently until the target or the list
                                    // start is met. The target itself is selected below and sends
                                    // the only callback.
                                    do
                                    {
                                        start.SetSelection(false, true, UserControlElementItem.SelectedChangedEventArgs.States.ButtonDown, modifier);
                                        start.GetPrevItem(false, true, out start);
                                    }
                                    while (start != null && start != item);
                                }
                                item.SetSelection(true, true,
                                    UserControlElementItem.SelectedChangedEventArgs.States.ButtonDown, modifier);

                                this.ParentElement.SynchronizeNow(); // if it hung up, then they invalidated only 
                            }
                        }
                        e.Handled = true;
                        break;
                    }
                // move the selection to the last item visible in the list 
                case Keys.Next:
                    {

                        // Page Down mirrors Page Up: the cursor is scrolled to the top, the last
                        // visible item is taken, and a Shift range walks forward from the anchor.
                        if ((selecteditem != null) && (!selecteditem.Visible))
                        {
                            this.ParentElement.MakeVisible(selecteditem, MoveItem.Top);
                        }

                        UserControlElementItemData item = this.ParentElement.LastVisibleItemFrom(selecteditem, out atEnd);
                        if (item != null)
                        {
                            // search next visible item, there must one
                            if (!atEnd && item == selecteditem)
                            {
                                this.ParentElement.MakeVisible(item, MoveItem.Top);
                                item = this.ParentElement.LastVisibleItemFrom(item, out atEnd);
                            }

                            if (item != null)
                            {
                                UserControlElementItemData start = sel.FirstItem;
                                this.ParentElement.SelectedItems.Clear();
                                if ((modifier == UserControlElementItem.ModifierKeyState.Shift) && (start != null))
                                {
                                    do
                                    {
                                        start.SetSelection(false, true, UserControlElementItem.SelectedChangedEventArgs.States.ButtonDown, modifier);
                                        start.GetNextItem(false, true, out start);
                                    }
                                    while (start != null && start != item);
                                }
                                item.SetSelection(true, true,
                                    UserControlElementItem.SelectedChangedEventArgs.States.ButtonDown, modifier);

                                this.ParentElement.SynchronizeNow();
                            }
                        }
                        e.Handled = true;
                        break;
                    }

                // return calls Callback with Enter key
                case Keys.Return:
                    {
                        // do a selection for the new item
                        if (selecteditem != null)
                        {
                            // Enter re-selects the cursor with state ButtonEnter. If it is already
                            // selected, SetSelection sends SelectedUpdated instead of
                            // SelectedChanged.
                            selecteditem.SetSelection(true, true,
                                UserControlElementItem.SelectedChangedEventArgs.States.ButtonEnter, modifier);
                        }
                        e.Handled = true;
                        break;
                    }

                // Delete leaves Handled false, so the key stays with other handlers.
                case Keys.Delete:
                    {
                        break;
                    }

                default:
                    // select all the items
                    if (this.ParentElement.MultiSelect && e.KeyCode == Keys.A && e.Control)
                    {
                        // Select-all is Ctrl+A, and only with MultiSelect.
                        this.ParentElement.SelectAllItems();
                        e.Handled = true;
                    }
                    else if (modifier != UserControlElementItem.ModifierKeyState.Ctrl)
                    {
                        // KeyValue is a virtual key code cast to char, and control characters are
                        // skipped. Letters and digits map to their ASCII form, e.g. Keys.A (65)
                        // becomes 'A'.
                        if (!char.IsControl((char)e.KeyValue))
                        {
                            // search for specific char 
                            this.ParentElement.NavigateToItem((uint)e.KeyValue);
                            e.Handled = true;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// The base item has no neighbours. Arrow keys, Page Up/Down ranges and SelectMultiItems
        /// all depend on overrides of this and GetPrevItem.
        /// </summary>
        public virtual void GetNextItem(bool expandable, bool firstItem, out UserControlElementItemData itemData)
        {
            itemData = null;
        }

        public virtual void GetPrevItem(bool expandable, bool firstItem, out UserControlElementItemData itemData)
        {
            itemData = null;
        }

        /// <summary>
        /// decorates only  
        /// </summary>
        public virtual bool SetActivateItem(long milliseconds)
        {
            // false without a parent element. The delay value is passed through unchanged.
            if (this.ParentElement != null)
            {
                this.ParentElement.SetActivateItemData(this, milliseconds);
                return true;
            }
            return false;
        }

        public virtual void DeactivateItem()
        {
        }

        public void ResetActivateItem()
        {
            if (this.ParentElement != null)
            {
                // Clearing uses null and 0.
                this.ParentElement.SetActivateItemData(null, 0);
            }
        }

        /// <summary>
        /// Base class for individual items. Should be derived.
        /// </summary>
        public class ItemBase
        {
            // static version counter for all items 
            private static int lastVersion;

            // version counter id for this item
            private int version;

            // the parent item data 
            private UserControlElementItemData itemData;

            /// <summary>
            /// Items keep version 0 until their first change, except images, which get one on
            /// creation.
            /// </summary>
            internal UserControlElementItemData ItemData
            {
                get { return this.itemData; }
            }
            internal int Version
            {
                get { return this.version; }
            }

            /// <summary>
            /// Creates a new item within a given item data.
            /// </summary>
            /// <param name="itemData">Parent item data.</param>
            public ItemBase(UserControlElementItemData itemData)
            {
                this.itemData = itemData;
            }

            /// <summary>
            /// Increments the version counter and updates the modify flag.
            /// Itemdata is marked modified then.
            /// </summary>
            protected internal void IncVersion()
            {
                // The counter is static and shared by all items of all lists, so versions order
                // changes across everything. At int.MaxValue it wraps to 0 instead of overflowing
                // into negative values.
                if (lastVersion == int.MaxValue)
                    lastVersion = 0;
                else
                    lastVersion++;

                this.version = lastVersion;
                if (this.itemData != null)
                {
                    if (this.itemData.ParentElement != null)
                    {
                        // Every version change notifies the list element with the owning item
                        // data, not with the single item.
                        this.itemData.ParentElement.NotifyUpdate(new UserControlElement.NotifyUpdateItemChanged(this.itemData));
                    }
                }
            }
        }

        /// <summary>
        /// Text  Klasse die alle wichtigen contents der ausgabe beinhaltet
        /// </summary>
        public class TextItem : ItemBase
        {
            // text to draw
            private string text;

            // font to use
            private System.Drawing.Font font;

            // stringformatemethod to use  
            private System.Drawing.StringFormat stringFormat;

            // text-pos x  
            private int left;

            // test-pos y  
            private int top;

            // width of the text-area   
            private int width;

            // height of the text-area   
            private int height;

            // calc with of the text-area   
            private int measuredWidth;

            private bool editMode;

            private string oldText;

            private bool locked;

            // text color  
            private System.Drawing.Color textColor;

            // visible flag  
            private bool visible;

            // text-length change flag for recalc with  
            private bool textChanged;




            /// <summary>
            /// text des items setzen/geben
            /// </summary>
            public string Text
            {
                get { return text; }
                set
                {
                    // A real change marks the text for re-measuring and bumps the version. Font
                    // and StringFormat changes do the same.
                    if (text != value)
                    {
                        text = value;
                        textChanged = true;
                        IncVersion();
                    }
                }
            }

            public System.Drawing.Font Font
            {
                get { return font; }
                set
                {
                    // Fonts are compared with Equals.
                    if (!font.Equals(value))
                    {
                        font = value;
                        textChanged = true;
                        IncVersion();
                    }
                }
            }

            public System.Drawing.Color TextColor
            {
                get { return textColor; }
                set
                {
                    // Always bumps the version, even when the color is unchanged.
                    textColor = value;
                    IncVersion();
                }
            }

            public System.Drawing.StringFormat StringFormat
            {
                get { return stringFormat; }
                set
                {
                    // StringFormat is compared by reference.
                    if (stringFormat != value)
                    {
                        stringFormat = value;
                        textChanged = true;
                        IncVersion();
                    }
                }
            }

            public int Left
            {
                get { return left; }
                set
                {
                    if (left != value)
                    {
                        left = value;
                        IncVersion();
                    }
                }
            }

            public int Top
            {
                get { return top; }
                set
                {
                    if (top != value)
                    {
                        top = value;
                        IncVersion();
                    }
                }
            }

            public int Width
            {
                get { return this.width; }
                set
                {
                    if (width != value)
                    {
                        width = value;
                        IncVersion();
                    }
                }
            }

            /// <summary>
            /// Returns the text width in pixels.
            /// </summary>
            public int MeasuredWidth
            {
                get
                {
                    // With measuring off, the configured Width is reported. Otherwise the width is
                    // recomputed lazily after text, font or format changed.
                    if (ItemData.IsMeasuringText)
                    {
                        if (textChanged)
                            CalcTextWidth();
                        return measuredWidth;
                    }
                    else
                        return width;
                }
            }

            public int Height
            {
                get { return height; }
                set
                {
                    if (height != value)
                    {
                        height = value;
                        IncVersion();
                    }
                }
            }
            
            public bool Locked
            {
                get { return this.locked; }
                set
                {
                    // A locked text item cannot enter edit mode.
                    if (this.locked != value)
                    {
                        this.locked = value;
                        IncVersion();
                    }
                }
            }

           
            public bool Visible
            {
                get { return visible; }
                set
                {
                    if (visible != value)
                    {
                        visible = value;
                        IncVersion();
                    }
                }
            }
            internal System.Drawing.Rectangle Rect
            {
                // Reading Rect can trigger a text measurement.
                get { return new System.Drawing.Rectangle(left, top, this.MeasuredWidth, height); }
            }

            internal bool EditMode
            {
                get { return editMode; }
            }
            internal string OldText
            {
                get { return oldText; }
                set { oldText = value; }
            }

            // create a text item
            internal TextItem(UserControlElementItemData itemData)
                : base(itemData)
            {
                // standard config of stringFormat
                this.stringFormat = utilUI.Fonts.Formats.NoWrapNoLimitAndLineCentered;
                // set to default font
                this.font = utilUI.Fonts.DefaultFont;


                // A new text item keeps version 0 and sends no notification until its first
                // change.
                this.editMode = false;
                this.locked = false;
                this.textColor = System.Drawing.SystemColors.ControlText;
                this.visible = true;
                this.textChanged = false;
            }

            /// <summary>
            /// Begins the edit mode for the item.
            /// Edit boxes only.
            /// </summary>
            public void BeginEdit()
            {
                // Only visible, unlocked items start editing. A repeated call while editing only
                // updates the control.
                if ((Visible) && (!this.locked) && (ItemData != null))
                {
                    if (!editMode)
                    {
                        this.editMode = true;
                        this.IncVersion();
                        // OldText is kept for the TextChanged callback of EndEdit.
                        this.oldText = this.text;
                        this.ItemData.EditModeInc = true;
                        int indexOfTextItem = -1;

                        for (int i = 0; i < this.ItemData.TextCount; i++)
                        {
                            if (this.ItemData.GetTextItem(i) == this)
                            {
                                indexOfTextItem = i;
                            }
                        }
                        if (indexOfTextItem >= 0 && (this.ItemData.ParentElement != null))
                        {
                            // calback, about to change text
                            UserControlElementItem.TextItemTextBeforeChangeEventArgs textChangingCallbackArgs = new
                                UserControlElementItem.TextItemTextBeforeChangeEventArgs(this.ItemData.ParentElement,
                                indexOfTextItem, this.text);

                            if (this.ItemData.Control == null)
                            {
                                // The before-change callback goes through the control, so one is
                                // created if the item has none yet.
                                this.ItemData.MakeControlVisible();
                            }

                            // send callback
                            this.ItemData.Control.Callback(textChangingCallbackArgs);

                            if (textChangingCallbackArgs.Handled)
                            {
                                // A handler may replace the edit text. It is written to the field,
                                // so textChanged stays unset and no further version bump happens.
                                this.text = textChangingCallbackArgs.EditText;
                            }
                        }
                        else
                        {
                            InternalTrace.Error("Textitem not found");
                        }
                    }
                    ItemData.Update();
                }
            }

            /// <summary>
            /// Ends the edit mode of the item (eventually saves the new text)
            /// Edit boxes only
            /// </summary>
            /// <param name="save">True, if new text should be saved.</param>
            public void EndEdit(bool save)
            {
                int index = -1;

                if (this.editMode)
                {
                    this.editMode = false;
                    // The counter drops before any callback, so handlers already see the reduced
                    // EditMode.
                    this.ItemData.EditModeInc = false;
                    // Both the save and the abort callback carry the text item's index.
                    for (int i = 0; i < this.ItemData.TextCount; i++)
                    {
                        if (this.ItemData.GetTextItem(i) == this)
                        {
                            index = i;
                        }
                    }
                    if (save)
                    {
                        if (index >= 0)
                        {
                            UserControlElementItem control = this.ItemData.Control;
                            if (control != null)
                            {
                                // Text der Textbox vom Control holen
                                string newText = control.GetTextBoxString(index);

                                // if valid string from textbox of the elementItem 
                                if (newText != null)
                                {
                                    // The new text comes from the control's text box. This method
                                    // does not write it into Text; it reports new and old text and
                                    // syncs the element.
                                    if (this.ItemData.ParentElement != null)
                                    {
                                        // callback, just current  attribute 
                                        control.Callback(new UserControlElementItem.TextItemTextChangedEventArgs(this.ItemData.ParentElement, index, newText, this.OldText));
                                        this.ItemData.ParentElement.SynchronizeNow();
                                    }
                                }
                            }
                        }
                        else
                        {
                            InternalTrace.Error("Textitem not found");
                        }
                    }
                    else
                    {
                        if ((this.ItemData.Control != null) && (this.ItemData.ParentElement != null))
                        {
                            this.ItemData.Control.Callback(new UserControlElementItem.TextItemEditAbortedEventArgs(this.ItemData.ParentElement, index));
                        }
                    }
                    // Both save and abort bump the version and update the control.
                    IncVersion();
                    this.ItemData.Update();
                }
            }

            /// <summary>
            /// bekommt die breite der textausdehnung 
            /// </summary>
            private void CalcTextWidth()
            {
                // The flag is cleared first, so an early return still counts as measured.
                textChanged = false;

                if (!ItemData.IsMeasuringText)
                    return;

                UserControlElement parent = ItemData.ParentElement;
                // Empty text, or an item outside a list element, measures 0.
                if (string.IsNullOrEmpty(text) || parent == null)
                {
                    measuredWidth = 0;
                    return;
                }

                // The primary screen's working-area width is the layout limit. One "l" is appended
                // before measuring, so the result is slightly wider than the text alone.
                measuredWidth = CutilDotNet.Helper.GraphicHelper.DisplayTextWidth(text + "l", font,
                    System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width, stringFormat);
            }
        }

        /// <summary>
        /// Item-Definition fuer Bilder
        /// </summary>
        public class ImageItem : ItemBase
        {
            /// <summary>
            /// imagenumber
            /// </summary>
            private int imageIndex;

            /// <summary>
            /// the overlay indexes
            /// </summary>
            private IList<int> overlays = new List<int>();

            /// <summary>
            /// image-position x
            /// </summary>
            private int left;

            /// <summary>
            /// image-position y
            /// </summary>
            private int top;

            /// <summary>
            /// tip for image
            /// </summary>
            private string toolTipText;

            /// <summary>
            ///  image alignment
            /// </summary>
            private System.Windows.Forms.HorizontalAlignment alignment;

            public int ImageIndex
            {
                get
                {
                    return this.imageIndex;
                }
                set
                {
                    if (imageIndex != value)
                    {
                        this.imageIndex = value;
                        IncVersion();
                    }
                }
            }

            public IList<int> Overlays
            {
                get { return this.overlays; }
            }

            /// <summary>
            /// add a overlay index 
            /// </summary>
            public void AddOverlay(int index)
            {
                // -1 is ignored, so it can stand for no overlay.
                if (index != -1)
                {
                    this.overlays.Add(index);
                    IncVersion();
                }
            }

            /// <summary>
            /// clears all images indexes in the overlays
            /// </summary>
            public void ClearOverlays()
            {
                // Bumps the version even when there were no overlays.
                this.overlays.Clear();
                IncVersion();
            }

            public System.Windows.Forms.HorizontalAlignment Alignment
            {
                get { return alignment; }
                set
                {
                    // Center throws NotImplementedException, so only Left and Right are stored.
                    // Alignment changes do not bump the version.
                    if (value == System.Windows.Forms.HorizontalAlignment.Center)
                        throw new NotImplementedException();

                    this.alignment = value;
                }
            }

            public int Left
            {
                get { return left; }
                set
                {
                    if (left != value)
                    {
                        left = value;
                        IncVersion();
                    }
                }
            }

            public int Top
            {
                get { return top; }
                set
                {
                    if (top != value)
                    {
                        top = value;
                        IncVersion();
                    }
                }
            }

            public string ToolTipText
            {
                get { return this.toolTipText; }
                set
                {
                    // Tooltip changes do not bump the version.
                    if (toolTipText != value)
                    {
                        toolTipText = value;
                    }
                }
            }

            internal System.Drawing.Rectangle Rect
            {
                get
                {
                    System.Drawing.Size sz = this.Size;
                    return new System.Drawing.Rectangle(left, top, sz.Width, sz.Height);
                }
            }
            

            public System.Drawing.Size Size
            {
                get
                {
                    // 0x0 without a parent element, without an image list, or with ImageIndex
                    // below 0 (the default -1).
                    if (this.ItemData != null && this.ItemData.ParentElement != null && 
                        this.ItemData.ParentElement.ImageList != null && this.ImageIndex >= 0)
                    {
                        return new System.Drawing.Size(this.ItemData.ParentElement.ImageList[this.ImageIndex].Width,
                                this.ItemData.ParentElement.ImageList[this.ImageIndex].Height);
                    }
                    return new System.Drawing.Size(0, 0);
                }
            }

            // erstellt ein neues Imageitem, bestimmt welches ItemData das Imageitem hat
            internal ImageItem(UserControlElementItemData itemData)
                : base(itemData)
            {
                // -1 means no image.
                this.imageIndex = -1;
                this.toolTipText = "";
                this.alignment = System.Windows.Forms.HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// erstellt einen vertikalen Splitter (Grenzziehung)
        /// </summary>
        public class VSplitter : ItemBase
        {
            /// <summary>
            /// Y-Pos
            /// </summary>
            private int top;

            /// <summary>
            /// X-Pos
            /// </summary>
            private int left;

            /// <summary>
            /// Höheer des vertikalen Splitters
            /// </summary>
            private int height;

            /// <summary>
            /// Breite des vertikalen Splitters
            /// </summary>
            private int width;

            /// <summary>
            /// Minimale X-Pos bei Verschiebung
            /// </summary>
            private int minimumPosX;

            /// <summary>
            /// Max-Delta X-Pos bei Verschiebung
            /// </summary>
            private int maxDeltaPosX;

            private bool visibleLine;

            private SplitterStyles splitterStyle;


            public bool VisibleLine
            {
                get { return visibleLine; }
                set
                {
                    if (visibleLine != value)
                    {
                        visibleLine = value;
                        IncVersion();
                    }
                }
            }
       
            public int Top
            {
                get { return top; }
                set
                {
                    if (top != value)
                    {
                        top = value;
                        IncVersion();
                    }
                }
            }

            public int Left
            {
                get { return left; }
                set
                {
                    if (left != value)
                    {
                        left = value;
                        IncVersion();
                    }
                }
            }

            public int Right
            {
                // Example: Left 100 and Width 5 give 105.
                get { return left + width; }
            }

            public int Height
            {
                get { return height; }
                set
                {
                    if (height != value)
                    {
                        height = value;
                        IncVersion();
                    }
                }
            }
            
            public int Width
            {
                get { return this.width; }
                set
                {
                    if (width != value)
                    {
                        width = value;
                        IncVersion();
                    }
                }
            }

            public int MaxDeltaPosX
            {
                get { return this.maxDeltaPosX; }
                set
                {
                    // Always bumps the version, while MinimumPosX and SplitterStyle never do.
                    this.maxDeltaPosX = value;
                    IncVersion();
                }
            }
            
            public int MinimumPosX
            {
                get { return this.minimumPosX; }
                set
                {
                    this.minimumPosX = value;
                }
            }

            public SplitterStyles SplitterStyle
            {
                get { return splitterStyle; }
                set
                {
                    splitterStyle = value;
                }
            }

            /// <summary>
            /// erstellt den vertikalen Splitter
            /// </summary>
            internal VSplitter(UserControlElementItemData itemData)
                : base(itemData)
            {
                // Left stays -1 until positioned. The other defaults are width 5, minimum X 20 and
                // maximum shift 50.
                this.left = -1;
                this.width = 5;
                this.minimumPosX = 20;
                this.maxDeltaPosX = 50;
                this.visibleLine = true;
                this.splitterStyle = SplitterStyles.Dot;
            }
        }

        /// <summary>
        /// erstellt einen horizontalen Splitter (Grenzziehung)
        /// </summary>
        public class HSplitter : ItemBase
        {
            /// <summary>
            /// Y-Pos
            /// </summary>
            private int top;

            /// <summary>
            /// X-Pos
            /// </summary>
            private int left;

            /// <summary>
            /// Breite des horizontalen Splitters
            /// </summary>
            private int width;

            /// <summary>
            /// Höhe des horizontalen Splitters
            /// </summary>
            private int height;
            
            private bool visibleLine;

            private int lineShift;

            private SplitterStyles splitterStyle;

            public bool VisibleLine
            {
                get { return visibleLine; }
                set
                {
                    if (visibleLine != value)
                    {
                        visibleLine = value;
                        IncVersion();
                    }
                }
            }

            public int Top
            {
                get { return top; }
                set
                {
                    if (top != value)
                    {
                        top = value;
                        IncVersion();
                    }
                }
            }

            public int Left
            {
                get { return left; }
                set
                {
                    if (left != value)
                    {
                        left = value;
                        IncVersion();
                    }
                }
            }

            public int Bottom
            {
                // Example: Top 40 and Height 3 give 43.
                get { return top + height; }
            }

            public int Width
            {
                get { return this.width; }
                set
                {
                    if (width != value)
                    {
                        width = value;
                        IncVersion();
                    }
                }
            }

            public int Height
            {
                get { return height; }
                set
                {
                    // Height and LineShift bump the version even when unchanged.
                    height = value;
                    IncVersion();
                }
            }

            public int LineShift
            {
                get { return lineShift; }
                set
                {
                    lineShift = value;
                    IncVersion();
                }
            }

            public SplitterStyles SplitterStyle
            {
                get { return splitterStyle; }
                set
                {
                    splitterStyle = value;
                }
            }

            /// <summary>
            /// erstellt den horizontalen Splitter
            /// </summary>
            internal HSplitter(UserControlElementItemData itemData)
                : base(itemData)
            {
                // Top stays -1 until positioned; the default height is 3.
                this.top = -1;
                this.height = 3;
                this.visibleLine = true;
                this.lineShift = 0;
                this.splitterStyle = SplitterStyles.Dot;
            }
        }

        /// <summary>
        /// defines a background style
        /// </summary>
        public enum BackgroundStyle
        {
            /// <summary>
            /// undefined
            /// </summary>
            Undefinded,
            /// <summary>
            /// Default background 
            /// </summary>
            Default,
            /// <summary>
            /// White background 
            /// </summary>
            White,
            /// <summary>
            /// active background for a section 
            /// </summary>
            ActiveSection,
            /// <summary>
            /// active background for an item
            /// </summary>
            ActiveItem,
            /// <summary>
            /// inactive background for an element item 
            /// </summary>
            InActiveItem,
            VisualManager,
        };

    }
}
