/*
 * Tree node data: holds its child collection, a link to the collection that contains it, and its
 * expanded state, level and expand/collapse symbol. State changes are forwarded through
 * NotifyUpdate to the tree, which queues a relayout. Outside an update the Expanded setter only
 * asks the tree to raise UpdateExpanded; inside one it changes the state and posts Expand or
 * Collapse. UpdateWidth and LoadExtendStateImage measure the row for the tree's first layout pass.
 * GetNextItem and GetPrevItem walk the tree depth-first for keyboard selection, and
 * ChgSelectionOnKeyDown drives them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using CutilDotNet.Util;

namespace utilUIDotNet.UserControls
{
    /******************************************************************************
     * class TreeItemData
     * stores the size, color, image, text attributes for a list entry
     */
    public class UserControlElementTreeItemData : UserControlElementItemData
    {
        // distance between pictures
        protected const int ConstImageSpaceX = 2;

        /// <summary>
        /// Starts true, so new nodes show their children.
        /// </summary>
        private bool expanded;
        private bool expandBySelection;
        private bool extendStateSymbolVisible;
        /// <summary>
        /// Children of this node; the collection is created with this node as its parent item.
        /// </summary>
        private UserControlElementTreeItemCollection items;
        /// <summary>
        /// The collection that contains this node; null while the node is detached. Navigation
        /// climbs the tree through its ParentItem.
        /// </summary>
        private UserControlElementTreeItemCollection parentCollection;
        private ExtendStateSymbolType extendStateSymbol;
        private bool leaveSpaceForPic;
        /// <summary>
        /// Rewritten by both tree layout passes on every layout; root items get 0.
        /// </summary>
        private int level;

        /// <summary>
        /// Custom leaves image slot 0 to other code, and UpdateWidth counts it like any other
        /// image. Arrow shows the tree's open or closed image there. None keeps the slot empty but
        /// still reserves its width.
        /// </summary>
        public enum ExtendStateSymbolType
        {
            None,
            Custom,
            Arrow
        }

        /// <summary>
		/// Gets or sets the extend state symbol.
		/// </summary>
		/// <value>The extend state symbol.</value>
        public ExtendStateSymbolType ExtendStateSymbol
        {
            get { return extendStateSymbol; }
            set
            {
                // Only a real change queues a relayout in the tree.
                if (extendStateSymbol != value)
                {
                    extendStateSymbol = value;
                    NotifyUpdate(new UserControlElementTree.NotifyUpdateExtendStateSymbolType(this));
                }
            }
        }

        /// <summary>
		/// Gets or sets the control.
		/// </summary>
		/// <value>The control.</value>
        public new UserControlElementTreeItem Control
        {
            // The cast holds because GenerateControl creates a UserControlElementTreeItem.
            get { return (UserControlElementTreeItem)base.Control; }
            set { base.Control = value; }
        }

        /// <summary>
        /// Get Collection ob items owned my the TreeItem
        /// </summary>
        public UserControlElementTreeItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// Set/ Get Collection as parent of the TreeItem
        /// </summary>
        public UserControlElementTreeItemCollection ParentCollection
        {
            get { return parentCollection; }
            set { parentCollection = value; }
        }

        /// <summary>
        /// Set/Get if the Element has Space for the Picture
        /// </summary>
        public bool LeaveSpaceForPic
        {
            get
            {
                return leaveSpaceForPic;
            }
            set
            {
                leaveSpaceForPic = value;
            }
        }

        /// <summary>
        /// Set/Get Level of TreeItem
        /// </summary>
        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
            }
        }

        /// <summary>
        /// Height captured in the constructor. For the first root item, the tree uses it as the
        /// vertical scroll step.
        /// </summary>
        private int defaultHeight;
        public int DefaultHeight
        {
            get
            {
                return defaultHeight;
            }
            set
            {
                defaultHeight = value;
            }
        }

        /// <summary>
		/// Gets or sets a value indicating whether this <see cref="UserControlElementTreeItemData"/>
		/// is expandes.
		/// </summary>
		/// <value><c>true</c> if expanded; otherwise, <c>false</c>.</value>
        public bool Expanded
        {
            get
            {
                return expanded;
            }
            set
            {
                // Outside an update the tree raises UpdateExpanded and the stored state stays
                // unchanged. Inside an update the state changes and Expand or Collapse is queued,
                // only when the value differs. A node without a ParentCollection ignores
                // assignments outside an update.
                if (Updating == false)
                {
                    if (ParentCollection != null)
                    {
                        ParentCollection.Tree.CallbackUpdateExpanded(this, value);
                    }
                }
                else
                {
                    if (expanded != value)
                    {
                        expanded = value;

                        if (expanded)
                        {
                            NotifyUpdate(new UserControlElementTree.NotifyUpdateExpand(this));
                        }
                        else
                        {
                            NotifyUpdate(new UserControlElementTree.NotifyUpdateCollapse(this));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the,if extend state symbol is visible
        /// </summary>
        /// <value>The if extend state symbol visible.</value>
        public bool ExtendStateSymbolVisible
        {
            // When true, the symbol slot is filled even when the node has no children.
            get { return extendStateSymbolVisible; }
            set { extendStateSymbolVisible = value; }
        }

        /// <summary>
        /// Gets or sets the,if node expands by selection
        /// </summary>
        /// <value>The expand by selection.</value>
        public bool ExpandBySelection
        {
            // Lets keyboard navigation step into collapsed children and lets
            // MakeNodeVisibleExpandNodes open this node.
            get { return expandBySelection; }
            set { expandBySelection = value; }
        }

        public UserControlElementTreeItemData()
            : base()
        {
            // One image slot is reserved for the expand/collapse symbol. The row is 100 × 18
            // scaled for DPI, and the symbol defaults to Custom, so LoadExtendStateImage does
            // nothing until the symbol type changes.
            ImageCount = 1;
            items = new UserControlElementTreeItemCollection(this);
            expanded = true;
            expandBySelection = false;
            this.Size = utilUI.DpiScale.ScaledSize(new Size(100, 18));
            defaultHeight = this.Size.Height;
            extendStateSymbol = ExtendStateSymbolType.Custom;
            leaveSpaceForPic = true;
            extendStateSymbolVisible = false;
        }

        #region methods from base class
        /// <summary>
        /// generate type and TreeItemData
        /// </summary>
        /// <returns></returns>
        protected override string GetControlType()
        {
            // The name of the control type that GenerateControl creates.
            return typeof(UserControlElementTreeItem).Name;
        }

        /// <summary>
        /// generate UserControlElementTreeItem Element
        /// </summary>
        /// <returns></returns>
        protected override UserControlElementItem GenerateControl()
        {
            return new UserControlElementTreeItem();
        }
        #endregion

        /// <summary>
		/// Loads the state of the extend.
		/// </summary>
		/// <returns></returns>
        protected int LoadExtendStateImage()
        {
            // Sets image slot 0 for the symbol and returns the pixel width it reserves. That width
            // is the slot's Left plus the width of the tree's closed arrow image, for Arrow and
            // None when there are children or the symbol is forced visible. A childless node
            // reserves it only when leaveSpaceForPic is set. Custom and the error cases return 0.
            int extendStateWidth = 0;

            // Make sure the icon is drawn IF 'extendStateSymbol' is NOT custom drawn somewhere else
            // This MUST be created from inside TreeItemData, not Control, because the control doesn't
            // know about this.items and this.parentCollection

            if (extendStateSymbol != ExtendStateSymbolType.Custom)
            {
                if (ImageCount >= 1)
                {
                    if ((ParentCollection == null) && (items == null))
                    {
                        InternalTrace.Error("ParentCollection and items should not be null at the same time");
                    }
                    else
                    {
                        // A root node has no parent collection, so the tree comes from its own
                        // child collection instead.
                        UserControlElementTree tree = (ParentCollection != null) ?
                            ParentCollection.Tree : items.Tree;

                        if ((Items.Count > 0) || extendStateSymbolVisible)
                        {
                            // Arrow2 for opened & Arrow1 for closed
                            if (extendStateSymbol == ExtendStateSymbolType.Arrow)
                            {
                                if (Expanded)
                                {
                                    GetImageItem(0).ImageIndex = tree.ExtendStateOpenArrowImageIndex;
                                }
                                else
                                {
                                    GetImageItem(0).ImageIndex = tree.ExtendStateClosedArrowImageIndex;
                                }
                                
                                // Centres the symbol vertically. Example: a 16-pixel image in an
                                // 18-pixel row gets Top 1.
                                GetImageItem(0).Top = (Size.Height - GetImageItem(0).Size.Height) / 2;

                                // The closed image's width is used in both states, so opening and
                                // closing never changes the row width.
                                extendStateWidth = GetImageItem(0).Left + tree.ImageList[tree.ExtendStateClosedArrowImageIndex].Width;
                            }
                            else if (extendStateSymbol == ExtendStateSymbolType.None)
                            {
                                // −1 leaves the slot empty while its width stays reserved.
                                GetImageItem(0).ImageIndex = -1;
                                
                                extendStateWidth = GetImageItem(0).Left + tree.ImageList[tree.ExtendStateClosedArrowImageIndex].Width;
                            }
                        }
                        else
                        {
                            GetImageItem(0).ImageIndex = -1;
                            
                            if (leaveSpaceForPic)
                            {
                                extendStateWidth = GetImageItem(0).Left + tree.ImageList[tree.ExtendStateClosedArrowImageIndex].Width;
                            }
                        }
                    }
                }
                else
                {
                    InternalTrace.Error("ImageCount must be >=1");
                }
            }

            return extendStateWidth;
        }

        /// <summary>
		/// Loads the control.
		/// </summary>
        protected override void LoadControl()
        {
            // The symbol is refreshed before the base builds the control; the returned width is
            // not needed here.
            LoadExtendStateImage();
            base.LoadControl();
        }

        /// <summary>
        /// updates with of Items
        /// Attention : NEED IMAGES/ TEXTS OF THIS CLASS NOT THOSE OF USERCONTROL !
        /// Otherwise it can be possible that size is updated in wrong TreeItemData
        /// </summary>
        public virtual void UpdateWidth()
        {
            // Computes the row's natural width and keeps its height. A zero-height row gets width
            // 0. Otherwise the width is the symbol width (slot 0 is then skipped in the image
            // loop), plus each image with an index ≥ 0 and ConstImageSpaceX, plus each text's
            // measured width. Example: symbol 20, one image 16, text 50 gives 20 + 18 + 50 = 88.
            int width = 0;

            if (this.Size.Height > 0)
            {
                int firstImage = 0;
                if (extendStateSymbol != ExtendStateSymbolType.Custom)
                {
                    firstImage = 1;
                    width += LoadExtendStateImage();
                }

                for (int i = ImageCount - 1; i >= firstImage; i--)
                {
                    UserControlElementItemData.ImageItem itemData = GetImageItem(i);

                    if (itemData.ImageIndex >= 0)
                    {
                        width = width + itemData.Size.Width + ConstImageSpaceX;
                    }
                }

                for (int i = TextCount - 1; i >= 0; i--)
                {
                    UserControlElementItemData.TextItem textItem = GetTextItem(i);

                    width += textItem.MeasuredWidth;
                }
            }

            Size = new Size(width, this.Size.Height);
        }

        /// <summary>
        /// notification about changes of tree
        /// </summary>
        /// <param name="notifyUpdateBase">notification object</param>
        internal void NotifyUpdate(UserControlElement.NotifyUpdateBase notifyUpdateBase)
        {
            // Notifications from a node not attached to an element are dropped.
            if (ParentElement != null)
            {
                ParentElement.NotifyUpdate(notifyUpdateBase);
            }
        }

        /// <summary>
        /// Moves TreeItemData to new position
        /// </summary>
        /// <param name="index">new Position</param>
        /// <param name="parentCollection">parent of new position</param>
        public void MoveTo(int index, UserControlElementTreeItemCollection parentCollection)
        {
            // A null target is ignored. Inside the same collection the node moves from its old
            // index; otherwise it is removed from its old collection first and inserted at index
            // in the target.
            if (parentCollection == null)
            {
                return;
            }

            if (ParentCollection == parentCollection)
            {
                int oldIndex = ParentCollection.IndexOf(this);
                if (oldIndex != index)
                {
                    ParentCollection.Move(oldIndex, index);
                }
            }
            else
            {
                if (ParentCollection != null)
                {
                    // remove from old collection
                    ParentCollection.Remove(this);
                }

                // add to new collection
                parentCollection.Insert(index, this);
            }
        }

        internal override void ChgSelectionOnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            // Acts on the last selected item. Right/Add expands and Left/Subtract collapses, only
            // for nodes with children. Back selects the parent: GetPrevItem on the parent with
            // firstItem false returns the parent itself when it qualifies. The base handler runs
            // afterwards in every case.
            if ((ParentElement != null) && (ParentElement.SelectedItems != null) && (ParentElement.SelectedItems.Count > 0))
            {
                UserControlElementItemData firstItem = ParentElement.SelectedItems.LastItem;

                UserControlElementTreeItemData treeItemData = firstItem as UserControlElementTreeItemData;
                if (treeItemData != null)
                {
                    switch (e.KeyCode)
                    {
                        case System.Windows.Forms.Keys.Right:
                        case System.Windows.Forms.Keys.Add:
                            if (treeItemData.Items.Count > 0)
                            {
                                treeItemData.Expanded = true;
                                e.Handled = true;
                            }
                            break;
                        case System.Windows.Forms.Keys.Left:
                        case System.Windows.Forms.Keys.Subtract:
                            if (treeItemData.Items.Count > 0)
                            {
                                treeItemData.Expanded = false;
                                e.Handled = true;
                            }
                            break;
                        case System.Windows.Forms.Keys.Back:
                            if ((treeItemData.ParentCollection != null) && (treeItemData.ParentCollection.ParentItem != null))
                            {
                                // get parent item
                                treeItemData.ParentCollection.ParentItem.GetPrevItem(false, false, out firstItem);

                                if (firstItem != null)
                                {
                                    ParentElement.SelectedItems.Clear();
                                    firstItem.SetSelection(true, true, UserControlElementItem.SelectedChangedEventArgs.States.ButtonBack,
                                    UserControlElementItem.ModifierKeyState.None);
                                }

                                e.Handled = true;
                            }
                            break;
                    }
                }
            }

            base.ChgSelectionOnKeyDown(e);
        }

        /// <summary>
        /// get next item
        /// </summary>
        /// <param name="expandable">under-lying items are expandable</param>
        /// <param name="firstItem">this item is the first item</param>
        /// <param name="nextItemData">next item</param>
        public override void GetNextItem(bool expandable, bool firstItem, out UserControlElementItemData nextItemData)
        {
            // Pre-order walk starting at this node; firstItem true skips the node itself. The
            // result must be Selectable. A node that is not Visible may just be scrolled away, so
            // it is accepted only when every ancestor is expanded, or expandable by selection when
            // expandable is set. The result is null at the end of the tree.
            int index = 0;
            nextItemData = null;

            UserControlElementTreeItemData itemData = this;

            while ((nextItemData == null) && (itemData != null))
            {
                if (!firstItem)
                {
                    // take only selectable nodes
                    if (itemData.Selectable)
                    {
                        nextItemData = itemData;
                        if (!itemData.Visible)
                        {
                            // make sure all parents are expanded
                            UserControlElementTreeItemData keepNode = itemData;
                            while (keepNode.ParentCollection != null && keepNode.ParentCollection.ParentItem != null && keepNode.ParentCollection.ParentItem != null)
                            {
                                keepNode = keepNode.ParentCollection.ParentItem;

                                if (!(expandable ? (keepNode.ExpandBySelection || keepNode.Expanded) : keepNode.Expanded))
                                {
                                    nextItemData = null;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (nextItemData == null)
                {
                    firstItem = false;

                    // Children are entered when the node is expanded or expandable by selection,
                    // whatever expandable says.
                    if ((itemData.Items != null) && (itemData.Items.Count > 0) &&
                            (itemData.Expanded || itemData.ExpandBySelection))
                    {
                        itemData = itemData.Items[0];
                    }
                    else
                    {
                        // With no child to enter, the walk takes the next sibling, climbing
                        // parents until one has a following sibling.
                        while (itemData != null)
                        {
                            if (itemData.ParentCollection != null)
                            {
                                index = itemData.ParentCollection.IndexOf(itemData);
                                if (index + 1 < itemData.ParentCollection.Count)
                                {
                                    itemData = itemData.ParentCollection[index + 1];
                                    break;
                                }
                                else
                                {
                                    itemData = itemData.ParentCollection.ParentItem;
                                }
                            }
                            else
                            {
                                itemData = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// get previous item
        /// </summary>
        /// <param name="expandable">under-lying items are expandable</param>
        /// <param name="firstItem">this item is the first item</param>
        /// <param name="prevItemData">previous item</param>
        public override void GetPrevItem(bool expandable, bool firstItem, out UserControlElementItemData prevItemData)
        {
            // Reverse pre-order walk. From each node it moves to the previous sibling and then
            // down to that sibling's last reachable descendant, or up to the parent when there is
            // no previous sibling. Example: for E following B, where B is expanded with children
            // [C, D], the order is B's subtree end D first.
            int index;

            prevItemData = null;

            UserControlElementTreeItemData itemData = this;
            while ((prevItemData == null) && (itemData != null))
            {
                if (!firstItem)
                {
                    // take only selectable nodes
                    if (itemData.Selectable)
                    {
                        prevItemData = itemData;

                        if (!itemData.Visible)
                        {
                            // make sure all parents are expanded
                            UserControlElementTreeItemData keepNode = itemData;
                            while (keepNode.ParentCollection != null && keepNode.ParentCollection.ParentItem != null && keepNode.ParentCollection.ParentItem != null)
                            {
                                keepNode = keepNode.ParentCollection.ParentItem;

                                if (!(expandable ? (keepNode.ExpandBySelection || keepNode.Expanded) : keepNode.Expanded))
                                {
                                    prevItemData = null;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (prevItemData == null)
                {
                    firstItem = false;

                    if (itemData.ParentCollection != null)
                    {
                        index = itemData.ParentCollection.IndexOf(itemData);
                        if (index > 0)
                        {
                            itemData = itemData.ParentCollection[index - 1];

                            // The descent stops at a node that is collapsed and not expandable by
                            // selection, or that has no children.
                            while (itemData != null && itemData.Items != null)
                            {
                                // NOT EXPANDED or NOT EXPANDABLE or NO CHILDREN in this item
                                if ((!itemData.Expanded && !itemData.expandBySelection)
                                        || (itemData.Items.Count <= 0))
                                {
                                    // not expanded or not expandable or no childs in this item
                                    break;
                                }
                                else
                                {
                                    // include item for selection
                                    itemData = itemData.Items[itemData.Items.Count - 1];
                                }
                            }
                        }
                        else
                        {
                            itemData = itemData.ParentCollection.ParentItem;
                        }
                    }
                    else
                    {
                        itemData = null;
                    }
                }
            }
        }

        public virtual string SortString
        {
            get
            {
                // Sorts by the first text item; a node without text gets an empty string.
                string sortString = "";

                if (TextCount > 0)
                {
                    sortString = GetTextItem(0).Text;
                }

                return sortString;
            }
        }
    }
}
