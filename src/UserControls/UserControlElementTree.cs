/*
 * A scrollable tree control that stacks UserControlElementTreeItemData rows vertically and indents
 * each expanded level by a per-level shift. Changes reach it through NotifyUpdate, which queues
 * layout-relevant notifications and sets scrollBarReCalc. RefreshElement compares the stored
 * client size and scroll offset with the current ones, and when anything differs or is queued it
 * runs UpdateAutoHeight and CalcPosition and then clears the queue. CalcPosition works in two
 * passes: CalcItemDefaultPosition measures natural widths and total height to size the scroll
 * range, then CalcItemPosition places rows against the scroll offset and marks which ones fall
 * inside displayRectangle. On Mono, AdjustFormScrollbars and WndProc restore the scroll offset
 * that the runtime moves by itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CutilDotNet.Util;

namespace utilUIDotNet.UserControls
{
    [ToolboxItem(false)]
    public class UserControlElementTree : UserControlElement
    {
        /// <summary>
        /// Root collection, created with this tree as its owner; CalcPosition and UpdateAutoHeight
        /// start their walks here.
        /// </summary>
        private UserControlElementTreeItemCollection items;
        /// <summary>
        /// Default indent in pixels per level (18 from the constructor). It is used for levels
        /// without an entry in levelShiftingList and as the horizontal scroll small change.
        /// </summary>
        private int levelShifting;
        /// <summary>
        /// Notifications received since the last layout. A non-empty list alone forces CalcPosition
        /// to run; RefreshElement clears it after each layout.
        /// </summary>
        private List<NotifyUpdateBase> notifyUpdateList;

        /// <summary>
        /// Area the rows are laid out in. Its left edge is shifted by the horizontal scroll offset
        /// and its width is the content width, never narrower than ViewSize. The DisplayRectangle
        /// override returns it.
        /// </summary>
        private Rectangle displayRectangle;
        /// <summary>
        /// Client size at the last layout; any difference makes RefreshElement lay out again and
        /// set heightChanged or widthChanged.
        /// </summary>
        private Size size;

        /// <summary>
        /// The scroll bars' offset at the last layout, so components are zero or negative.
        /// </summary>
        private Point scrollPositionNew;
        /// <summary>
        /// Forces a layout when set. NotifyUpdate sets it for structural changes and RefreshElement
        /// sets it when the scroll offset moved; it is reset after each layout.
        /// </summary>
        private bool scrollBarReCalc;
        /// <summary>
        /// When false, ScrollToControl leaves the offset unchanged and, on Mono, KeepScrollOffset
        /// restores offsets that the runtime changed.
        /// </summary>
        public bool useScrollToControl;

        /// <summary>
        /// Number of rows CalcItemPosition marked visible during the last layout; it is reset to 0
        /// only when a layout actually runs.
        /// </summary>
        public int VisibleCount;

        protected ContextMenuStrip ContextMenuStripElement      // context menu 1 element
        {
            get { return GetContextMenuStripItem(0); }
            set { SetContextMenuStripItem(0, value); }
        }

        protected ContextMenuStrip ContextMenuStripElementItem  // context menu 2 element item
        {
            get { return GetContextMenuStripItem(1); }
            set { SetContextMenuStripItem(1, value); }
        }

        /// <summary>
        /// Uses the current screen mouse position rather than the coordinates in e; nothing is
        /// shown when no element menu is set.
        /// </summary>
        internal void ShowContextMenu(MouseEventArgs e)
        {
            if (ContextMenuStripElement != null)
            {
                ShowContextMenu(Control.MousePosition, ContextMenuStripElement);
            }
        }

        /// <summary>
        /// The item menu is opened through the item control itself, and only when both the menu and
        /// the item exist.
        /// </summary>
        internal void ShowContextMenuForItem(UserControlElementTreeItem sourceItem, MouseEventArgs e)
        {
            if ((ContextMenuStripElementItem != null) && (sourceItem != null))
            {
                sourceItem.ShowContextMenu(Control.MousePosition, ContextMenuStripElementItem);
            }
        }

        #region de-/inflating events
        /// <summary>
        /// CallbackUpdateExpanded passes the requested expanded state as the second argument.
        /// </summary>
        public delegate void UpdateExpandedEventHandler(UserControlElementItemData itemData, bool selectable);
        /// <summary>
        /// Raised when Expanded is set on an item outside an update. In that case the item does not
        /// change its own state, so a subscriber must apply it.
        /// </summary>
        public event UpdateExpandedEventHandler UpdateExpanded;
        #endregion
        /// <summary>
        /// Set/ get if the tree is enabled
        /// </summary>
        public bool EnabledTree
        {
            // Separate from Control.Enabled; UpdateBackColor picks the colour from this flag.
            get
            {
                return enabled;
            }
            set
            {
                // Recolouring and repainting happen only on an actual change.
                if (enabled != value)
                {
                    enabled = value;

                    UpdateBackColor();

                    Refresh();
                }
            }
        }

        private int extendStateClosedArrowImageIndex;
        /// <summary>
        /// Index into the tree's ImageList used by Arrow items while collapsed.
        /// LoadExtendStateImage also takes the reserved symbol width from this image for all symbol
        /// types.
        /// </summary>
        public int ExtendStateClosedArrowImageIndex
        {
            get
            {
                return extendStateClosedArrowImageIndex;
            }
            set
            {
                extendStateClosedArrowImageIndex = value;
            }
        }

        private int extendStateOpenArrowImageIndex;
        /// <summary>
        /// Index into the tree's ImageList used by Arrow items while expanded.
        /// </summary>
        public int ExtendStateOpenArrowImageIndex
        {
            get
            {
                return extendStateOpenArrowImageIndex;
            }
            set
            {
                extendStateOpenArrowImageIndex = value;
            }
        }

        /// <summary>
        /// Per-level indent overrides keyed by int level. GetLevelShifting falls back to
        /// levelShifting when a level has no entry.
        /// </summary>
        private Hashtable levelShiftingList;

        /// <summary>
        /// Enthält alle im Tree dargestellten Datensätze
        /// </summary>
        public UserControlElementTreeItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// Eine Ebene nach rechts verschieben
        /// </summary>
        public int LevelShifting
        {
            get
            {
                return levelShifting;
            }
            set
            {
                // Queuing NotifyUpdateLevelShifting is what triggers the relayout; assigning the
                // same value does nothing.
                if (levelShifting != value)
                {
                    levelShifting = value;
                    NotifyUpdate(new NotifyUpdateLevelShifting(this));
                }
            }
        }

        /// <summary>
        /// Enable/Disable Horizontalen Scrollbar
        /// </summary>
        [Description("Enable/Disable Horizontalen Scrollbar"), Category("Behavior"), DefaultValue(true)]
        public bool HorizontalScrollBarEnabled
        {
            get
            {
                return HorizontalScroll.Enabled;
            }
            set
            {
                // The previous AutoScroll value is put back after the horizontal bar's Enabled
                // flag changes. CalcPosition and WndProc read this flag through the getter.
                bool tempAutoScroll = AutoScroll;

                AutoScroll = false;
                HorizontalScroll.Enabled = value;
                AutoScroll = tempAutoScroll;
            }
        }

        public Point ScrollPosition
        {
            get
            {
                // Offset recorded at the last layout, not the live scroll bar values. It can lag
                // the bars until RefreshElement next runs.
                return scrollPositionNew;
            }
        }

        /// <summary>
        /// Gets the display rectangle.
        /// </summary>
        /// <value>The display rectangle.</value>
        public override Rectangle DisplayRectangle
        {
            // Cached rectangle from CalcPosition; before the first layout it is the
            // ClientRectangle captured in the constructor.
            get { return displayRectangle; }
        }

        public UserControlElementTree()
			: base()
        {
            // erste Context Menu wird für den Root-Eintrag verwendet, zweite für die Elementeinträge
            ContextMenuStripCount = 2;
            // InitializeComponent sets AutoScroll and wires the Scroll and MouseClick handlers
            // before the collections exist.
            InitializeComponent();
            items = new UserControlElementTreeItemCollection(this);
            levelShifting = 18;
            notifyUpdateList = new List<NotifyUpdateBase>();
            displayRectangle = this.ClientRectangle;
            size = new Size();

            scrollPositionNew = Point.Empty;
            scrollBarReCalc = false;
            useScrollToControl = false;

            levelShiftingList = new Hashtable();

            // Keeps the background in step when the base Enabled property changes.
            EnabledChanged += new EventHandler(UserControlElementTree_EnabledChanged);

            BackColor = utilUI.Colors.DefaultBackgroundColor();
        }

        /// <summary>
        /// Reapplies the enabled or disabled background before the base applies the rest of the
        /// style.
        /// </summary>
        protected override void OnUpdateStyle()
        {
            UpdateBackColor();

            base.OnUpdateStyle();
        }

        /// <summary>
        /// Chooses the colour from the enabled field, not from Control.Enabled.
        /// </summary>
        private void UpdateBackColor()
        {
            if (enabled)
            {
                BackColor = utilUI.Colors.DefaultBackgroundColor();
            }
            else
            {
                BackColor = utilUI.Colors.InActiveManagerBackground;
            }
        }

        /// <summary>
        /// Stores the override and queues a relayout only when the effective indent changes.
        /// GetLevelShifting includes the fallback in that check. Example: with levelShifting 18 and
        /// no entry for level 2, DefineLevelShifting(2, 18) stores the value without a relayout.
        /// </summary>
        public void DefineLevelShifting(int level, int shifting)
        {
            if (GetLevelShifting(level) != shifting)
            {
                levelShiftingList[level] = shifting;
                NotifyUpdate(new NotifyUpdateLevelShifting(this));
            }
            else
            {
                levelShiftingList[level] = shifting;
            }
        }

        /// <summary>
        /// A negative level clears every override. No notification is queued, so the change shows
        /// at the next layout triggered by something else.
        /// </summary>
        public void ClearLevelShifting(int level)
        {
            if (level >= 0)
            {
                levelShiftingList.Remove(level);
            }
            else
            {
                levelShiftingList.Clear();
            }
        }

        /// <summary>
        /// calculates the height of the visible items
        /// </summary>
        /// <returns></returns>
        private int CalcHeight()
        {
            // Sums the heights of the base's AllItemList entries whose Visible flag is set, which
            // CalcItemPosition sets for rows in view.
            int height = 0;

            foreach (UserControlElementItemData itemData in AllItemList)
            {
                if (itemData.Visible)
                {
                    height = height + itemData.Size.Height;
                }
            }

            return height;
        }

        /// <summary>
        /// hide all subitems of items
        /// </summary>
        /// <param name="items"></param>
        private void HideItems(UserControlElementTreeItemCollection items)
        {
            foreach (UserControlElementTreeItemData itemData in items)
            {
                itemData.Visible = false;
                HideItems(itemData.Items);
            }
        }

        /// <summary>
        /// Adds the height of every item plus the descendants reachable through expanded nodes,
        /// whether or not they are in view; a null collection adds nothing.
        /// </summary>
        private void CalcShowableHeight(ref int height, UserControlElementTreeItemCollection items)
        {
            if (items != null)
            {
                foreach (UserControlElementTreeItemData itemData in items)
                {
                    height = height + itemData.Size.Height;

                    if (itemData.Expanded)
                    {
                        CalcShowableHeight(ref height, itemData.Items);
                    }
                }
            }
        }

        private int GetLevelShifting(int level)
        {
            object obj = levelShiftingList[level];
            // Entries that are not int are ignored and the default indent is returned.
            if ((obj != null) && (obj is int))
            {
                return (int)obj;
            }
            else
            {
                return levelShifting;
            }
        }

        /// <summary>
        /// Positionen der Items im Baum ermitteln
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="level"></param>
        /// <param name="items"></param>
        private void CalcItemPosition(ref Point pos, int level, UserControlElementTreeItemCollection items)
        {
            // The indent applied to children is the one for the next level down. Example: children
            // of root items sit GetLevelShifting(1) pixels to the right of their parent.
            int levelShifting = GetLevelShifting(level + 1);
            int posX;

            if (items != null)
            {
                // items is NOT empty => display items in this level
                foreach (UserControlElementTreeItemData itemData in items)
                {
                    // level des Items ermitteln
                    itemData.Level = level;

                    // Second layout pass: coordinates include the scroll offset, so rows above the
                    // view get negative Y.
                    posX = GetItemPosX(itemData, pos.X);

                    // calc size of item if necessary
                    if (itemData.Size.Width != displayRectangle.Width - posX)
                    {
                        // Each row is stretched to reach the right edge of displayRectangle.
                        // Example: width 300 with posX 36 gives a row 264 wide.
                        itemData.Size = new Size(displayRectangle.Width - posX, itemData.Size.Height);
                    }

                    // calc position off item
                    itemData.Location = new Point(posX + scrollPositionNew.X, pos.Y);

                    // refresh visibility of item
                    if ((itemData.Size.Height != 0) && (pos.Y + itemData.Size.Height >= displayRectangle.Top) &&
                        (pos.Y <= displayRectangle.Bottom))
                    {
                        itemData.Visible = true;
                        VisibleCount++;
                    }
                    else
                    {
                        itemData.Visible = false;
                    }

                    pos.Y = pos.Y + itemData.Size.Height;

                    if (itemData.Expanded)
                    {
                        pos.X = pos.X + levelShifting;
                        CalcItemPosition(ref pos, level + 1, itemData.Items);
                        // Restoring X after the recursion keeps later siblings at this level's
                        // indent.
                        pos.X = pos.X - levelShifting;
                    }
                }
            }
        }

        /// <summary>
        /// First layout pass in unscrolled coordinates. It measures each row's natural width with
        /// UpdateWidth, records the rightmost edge in maxWidth and leaves pos.Y at the total
        /// content height. The collection must not be null.
        /// </summary>
        private void CalcItemDefaultPosition(ref Point pos, ref int maxWidth, int level, UserControlElementTreeItemCollection items)
        {
            int levelShifting = GetLevelShifting(level + 1);
            int posX;

            foreach (UserControlElementTreeItemData itemData in items)
            {
                // level des Items ermitteln
                itemData.Level = level;

                posX = GetItemPosX(itemData, pos.X);

                itemData.Location = new Point(posX, pos.Y);

                itemData.UpdateWidth();

                // Example: a level-1 row at posX 18 that is 82 wide raises maxWidth to 100.
                int x = itemData.Size.Width + posX;
                if (maxWidth < x)
                {
                    maxWidth = x;
                }

                pos.Y = pos.Y + itemData.Size.Height;

                if (itemData.Expanded)
                {
                    pos.X = pos.X + levelShifting;
                    CalcItemDefaultPosition(ref pos, ref maxWidth, level + 1, itemData.Items);
                    pos.X = pos.X - levelShifting;
                }
                else
                {
                    // hide sub-items
                    HideItems(itemData.Items);
                }
            }
        }

        /// <summary>
        /// This function is called before the calculation of the item position to determine the left
        /// position of the control. It can be overwritten to position for example the '+' on an specific
        /// position
        /// </summary>
        /// <param name="itemData">The item.</param>
        /// <param name="posX">The original position x.</param>
        /// <returns></returns>
        protected virtual int GetItemPosX(UserControlElementTreeItemData itemData, int posX)
        {
            // Both layout passes call this hook, so an override moves a row and also changes its
            // measured and stretched width.
            return posX;
        }

        #region auto height
        /// <summary>
        /// Grows or shrinks the control to fit every showable row. It starts from
        /// ProposedItemHeight as extra space and caps the result at 65535. Example: three expanded
        /// rows of 18 plus ProposedItemHeight 18 give 72. Changing ClientSize here leaves the
        /// stored size stale, so the next RefreshElement lays out again.
        /// </summary>
        private void UpdateAutoHeight()
        {
            if (AutoHeight == true)
            {
                int autoHeight = ProposedItemHeight;

                CalcShowableHeight(ref autoHeight, items);
                if (autoHeight > 65535)
                {
                    autoHeight = 65535;
                }
                if (ClientSize.Height != autoHeight)
                {
                    ClientSize = new Size(ClientSize.Width, autoHeight);
                }
            }
        }

        public bool AutoHeight { get; set; }
        #endregion

        /// <summary>
        /// Set by RefreshElement just before CalcPosition by comparing against the stored size.
        /// </summary>
        private bool heightChanged;
        private bool widthChanged;

        /// <summary>
        /// berechnet Position von userControlElementItemTree
        /// /// </summary>
        private void CalcPosition()
        {
            int maxWidth = 0;
            int lastY = 0;

            Point pos = Point.Empty;

            // calc Position

            if (!heightChanged && !widthChanged && !scrollBarReCalc && notifyUpdateList.Count <= 0)
            {
                // Nothing changed since the last layout, so the rows keep their positions and
                // VisibleCount keeps its value.
                return;
            }

            // counter for visible items
            VisibleCount = 0;

            if ((items != null) && (items.Count > 0))
            {
                CalcItemDefaultPosition(ref pos, ref maxWidth, 0, Items);
                lastY = pos.Y;

                // Without horizontal auto scrolling, the scroll range width is the view width, so
                // horizontal overflow cannot be scrolled.
                if ((!HorizontalScrollBarEnabled) || (!AutoScroll))
                {
                    maxWidth = ViewSize.Width;
                }
            }

            if (AutoScroll)
            {
                // The 5 extra pixels leave a gap below the last row. The vertical step is the
                // first root item's DefaultHeight, and each large step is a page minus one step,
                // or 10 when the client is not taller than one step.
                AutoScrollMinSize = new Size(maxWidth, lastY + 5);
                VerticalScroll.SmallChange = (items != null && items.Count > 0) ? items[0].DefaultHeight : ProposedItemHeight;
                VerticalScroll.LargeChange = ClientSize.Height > VerticalScroll.SmallChange ? ClientSize.Height - VerticalScroll.SmallChange : 10;
                HorizontalScroll.SmallChange = levelShifting;
                HorizontalScroll.LargeChange = (ClientSize.Width > HorizontalScroll.SmallChange) ? ClientSize.Width - HorizontalScroll.SmallChange : 10;

                // recursionCount makes a layout that runs again during AdjustFormScrollbars skip
                // this block. The scroll bars are readjusted only after the user scrolled or after
                // items were removed.
                if (recursionCount == 0)
                {
                    if (GetScrollState(ScrollStateUserHasScrolled) || itemsRemoved)
                    {
                        ++recursionCount;
                        AdjustFormScrollbars((AutoScrollMinSize.Width > ClientRectangle.Width || AutoScrollMinSize.Height > ClientRectangle.Height));
                        --recursionCount;
                        itemsRemoved = false;
                    }
                }

                // Content that shrank below the offset (items collapsed or removed while scrolled
                // down) brings the offset back inside it.
                int maxScrollValue = Math.Max(0, AutoScrollMinSize.Height - ViewSize.Height);
                if (VerticalScroll.Value > maxScrollValue)
                {
                    VerticalScroll.Value = maxScrollValue;
                }

                // Takes the offset from the scroll bars whenever it differs from the one recorded,
                // for example after the clamp above.
                if (VerticalScroll.Value + scrollPositionNew.Y != 0 || HorizontalScroll.Value + scrollPositionNew.X != 0)
                {
                    scrollPositionNew.Y = -VerticalScroll.Value;
                    scrollPositionNew.X = -HorizontalScroll.Value;
                }

                
                if (!HorizontalScrollBarEnabled)
                {
                    if (maxWidth > ViewSize.Width)
                    {
                        maxWidth = ViewSize.Width;
                    }
                }

            }

            if (maxWidth < ViewSize.Width)
            {
                maxWidth = ViewSize.Width;
            }

            // The rectangle is shifted by the horizontal offset but not the vertical one; vertical
            // scrolling enters through the starting Y of the second pass.
            displayRectangle = new Rectangle(ClientRectangle.Left + scrollPositionNew.X,
                                                ClientRectangle.Top, maxWidth,
                                                ClientRectangle.Height);

            pos = new Point(0, scrollPositionNew.Y);

            CalcItemPosition(ref pos, 0, Items);
        }

        /// <summary>
        /// The client area that the scroll bars leave free. Windows takes its scroll bars out of the
        /// client area; Mono lays them over it, so rows as wide as the client would need a
        /// horizontal bar of their own.
        /// </summary>
        private Size ViewSize
        {
            get
            {
                Size view = ClientSize;
                if (mono)
                {
                    view.Width -= VerticalScroll.Visible ? SystemInformation.VerticalScrollBarWidth : 0;
                    view.Height -= HorizontalScroll.Visible ? SystemInformation.HorizontalScrollBarHeight : 0;
                }
                return view;
            }
        }

        /// <summary>
        /// Notify message form element control
        /// </summary>
        /// <param name="notifyUpdateBase"></param>
        public override void NotifyUpdate(NotifyUpdateBase notifyUpdateBase)
        {
            if (notifyUpdateBase is NotifyUpdateAdd)
            {
                ((NotifyUpdateAdd)notifyUpdateBase).ItemData.Parent = this;
            }

            if ((notifyUpdateBase is NotifyUpdateAdd)
                    || (notifyUpdateBase is NotifyUpdateRemove)
                    || (notifyUpdateBase is NotifyUpdateRemoveList)
                    || (notifyUpdateBase is NotifyUpdateExpand)
                    || (notifyUpdateBase is NotifyUpdateCollapse)
                    || (notifyUpdateBase is NotifyUpdateMakeVisible)
                    || (notifyUpdateBase is NotifyUpdateResize)
                    || (notifyUpdateBase is NotifyUpdateItemChanged)
                )
            {
                scrollBarReCalc = true;
            }

            if ((notifyUpdateBase is NotifyUpdateAdd) ||
                    (notifyUpdateBase is NotifyUpdateRemove) ||
                    (notifyUpdateBase is NotifyUpdateRemoveList) ||
                    (notifyUpdateBase is NotifyUpdateExpand) ||
                    (notifyUpdateBase is NotifyUpdateCollapse) ||
                    (notifyUpdateBase is NotifyUpdateResize) ||
                    (notifyUpdateBase is NotifyUpdateMoveNode) ||
                    (notifyUpdateBase is NotifyUpdateExtendStateSymbolType) ||
                    (notifyUpdateBase is NotifyUpdateLevelShifting))
            {
                notifyUpdateList.Add(notifyUpdateBase);
                Update();
            }
            else if (notifyUpdateBase is NotifyUpdateMakeVisible)
            {
                MakeNodeVisibleExpandNodes(((NotifyUpdateMakeVisible)notifyUpdateBase).ItemData, ((NotifyUpdateMakeVisible)notifyUpdateBase).SetTo);
            }

            base.NotifyUpdate(notifyUpdateBase);

            if (notifyUpdateBase is NotifyUpdateRemove || notifyUpdateBase is NotifyUpdateRemoveList)
            {
                itemsRemoved = true;
            }
        }

        /// <summary>
        /// Collects the collapsed ancestors from the nearest one upward, then expands them
        /// outermost first. It stops at the first one whose ExpandBySelection is false. Example:
        /// collapsed A (expandable by selection) containing collapsed B (not) gives the list [B,
        /// A]; A is expanded and B stops the loop. It synchronizes and repaints only when an
        /// ancestor was collapsed, then scrolls.
        /// </summary>
        private void MakeNodeVisibleExpandNodes(UserControlElementItemData itemData, MoveItem moveNode)
        {
            UserControlElementTreeItemData treeItemData = itemData as UserControlElementTreeItemData;
            if (treeItemData == null || treeItemData.ParentCollection == null)
            {
                return;
            }

            // get parent node list to expand needed node
            List<UserControlElementTreeItemData> parentList = new List<UserControlElementTreeItemData>();
            UserControlElementTreeItemData parentNode = treeItemData.ParentCollection.ParentItem;
            while (parentNode != null)
            {
                if (!parentNode.Expanded)
                {
                    parentList.Add(parentNode);
                }

                parentNode = (parentNode.ParentCollection != null) ? parentNode.ParentCollection.ParentItem : null;
            }

            // expand needed nodes
            if (parentList.Count > 0)
            {
                for (int index = parentList.Count - 1; index >= 0; index--)
                {
                    if (parentList[index].ExpandBySelection)
                    {
                        parentList[index].Expanded = true;
                    }
                    else
                    {
                        // stop look for other nodes since an expand is not possible
                        index = -1;
                    }
                }

                SynchronizeNow();

                Refresh();
            }

            MakeNodeVisibleScrollToNode(treeItemData, moveNode);

        }

        /// <summary>
        /// Does nothing without a vertical scroll bar or with MoveItem.None. Normal scrolls only
        /// when the item is not fully in view; other modes always scroll.
        /// </summary>
        private void MakeNodeVisibleScrollToNode(UserControlElementTreeItemData itemData, MoveItem moveNode)
        {
            if (itemData == null || moveNode == MoveItem.None || !VScroll)
            {
                return;
            }

            if (!itemData.IsFullyVisible || moveNode != MoveItem.Normal)
            {
                // The top value is the item's distance from the first root row, which puts it at
                // the top. The bottom value puts its lower edge at the bottom of the view.
                // Example: scroll value 100, item at Y 300 with height 18, display height 200
                // gives 300 + 18 + 100 − 200 = 218.
                int topScrollValue = itemData.Location.Y - Items[0].Location.Y;
                int bottomScrollValue = itemData.Location.Y + itemData.Size.Height + VerticalScroll.Value - displayRectangle.Height;
                // Normal mode aligns to the top when the item sits at or above the top edge,
                // otherwise to the bottom.
                int newScrollValue = (moveNode == MoveItem.Top || (moveNode == MoveItem.Normal && itemData.Location.Y <= 0)) ? topScrollValue : bottomScrollValue;
                int scrollValue = newScrollValue;

                scrollValue = Math.Max(scrollValue, VerticalScroll.Minimum);
                scrollValue = Math.Min(scrollValue, VerticalScroll.Maximum);

                VerticalScroll.Value = scrollValue;

                Refresh();
            }
        }

        protected override void RefreshElement(ref bool updated)
        {
            if (notifyUpdateList != null)
            {
                // The offset is read from the scroll bars: Mono derives AutoScrollPosition from the
                // overridden DisplayRectangle, whose Y is always 0.
                Point scrollBarPosition = new Point(-HorizontalScroll.Value, -VerticalScroll.Value);
                if ((size != ClientSize) || scrollBarReCalc ||
                        (notifyUpdateList.Count > 0) ||
                        !scrollBarPosition.Equals(scrollPositionNew))
                {
                    // The new size and offset are stored before layout so CalcPosition works with
                    // current values. Setting updated tells the base that the element changed.
                    heightChanged = !(size.Height == ClientSize.Height);
                    widthChanged = !(size.Width == ClientSize.Width);
                    scrollBarReCalc = scrollBarReCalc ? scrollBarReCalc : !scrollBarPosition.Equals(scrollPositionNew);
                    scrollPositionNew = scrollBarPosition;
                    size = ClientSize;

                    UpdateAutoHeight(); // update element height

                    CalcPosition();

                    notifyUpdateList.Clear();
                    scrollBarReCalc = false;

                    updated = true;
                }
            }
            base.RefreshElement(ref updated);
        }

        /// <summary>
        /// Focus sends WM_SETFOCUS, which on Mono passes through KeepScrollOffset in WndProc.
        /// </summary>
        private void UserControlElementTree_Scroll(object sender, ScrollEventArgs e)
        {
            Focus();
            Refresh();
        }

        // ####### start workaround Issue 77259 (.NET Autoscroll error in inherited Classes)
        protected override Point ScrollToControl(System.Windows.Forms.Control activeControl)
        {
            // Returning the current position keeps the view from jumping when a child control
            // gains focus.
            if (!useScrollToControl)
            {
                return AutoScrollPosition;
            }

            return base.ScrollToControl(activeControl);
        }
        // ####### end workaround

        /// <summary>
        /// Mono lays its scroll bars over the client area. When it adjusts them and when the tree
        /// takes the focus, it scrolls the active control into view without asking ScrollToControl:
        /// even a freed row, hidden where its item was. There, as on Windows, the offset stays where
        /// the scroll bars allow it.
        /// </summary>
        private static readonly bool mono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Offset holds the positive scroll values captured before the base call. Each value is
        /// clamped to Maximum − LargeChange + 1, the highest value the bar reaches by scrolling,
        /// and a hidden bar goes back to 0. Example: Maximum 500 and LargeChange 200 allow at most
        /// 301. Does nothing on Windows or when useScrollToControl is set.
        /// </summary>
        private void KeepScrollOffset(Point offset)
        {
            if (mono && !useScrollToControl)
            {
                HorizontalScroll.Value = HorizontalScroll.Visible ? Math.Min(offset.X, HorizontalScroll.Maximum - HorizontalScroll.LargeChange + 1) : 0;
                VerticalScroll.Value = VerticalScroll.Visible ? Math.Min(offset.Y, VerticalScroll.Maximum - VerticalScroll.LargeChange + 1) : 0;
                // Rows laid out for another offset, or a range that shrank under it, are laid out again.
                if (scrollPositionNew != new Point(-HorizontalScroll.Value, -VerticalScroll.Value))
                {
                    Update();
                }
            }
        }

        protected override void AdjustFormScrollbars(bool displayScrollbars)
        {
            // The offset must be read before the base call, because the base may move it.
            Point offset = new Point(HorizontalScroll.Value, VerticalScroll.Value);
            base.AdjustFormScrollbars(displayScrollbars);
            KeepScrollOffset(offset);
        }

        #region remove horizontal scroll bar

        /// <summary>
        /// When the horizontal bar is disabled, WS_HSCROLL is removed from the Win32 window style
        /// while the non-client area is calculated, so no space is reserved for the bar. The offset
        /// is captured before base handling so that a WM_SETFOCUS scroll can be undone.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_NCCALCSIZE = 0x0083;
            const int GWL_STYLE = -16;
            const int WS_HSCROLL = 0x00100000;
            const int WM_SETFOCUS = 0x0007;

            // if not HorizontalScrollBarEnabled force scroll bar to be invisible
            if (!HorizontalScrollBarEnabled)
            {
                if (m.Msg == WM_NCCALCSIZE)
                {
                    int nStyle = API.GetWindowLong(Handle, GWL_STYLE);
                    if ((nStyle & WS_HSCROLL) == WS_HSCROLL)
                    {
                        API.SetWindowLong(Handle, GWL_STYLE, nStyle & ~WS_HSCROLL);
                    }
                }
            }

            Point offset = new Point(HorizontalScroll.Value, VerticalScroll.Value);
            base.WndProc(ref m);
            if (m.Msg == WM_SETFOCUS)
            {
                KeepScrollOffset(offset);
            }
        }

        #endregion

        /// <summary>
        /// UserControlElementTreeItem inflated or deflated
        /// </summary>
        /// <param name="itemData">UserControlElementItemData</param>
        /// <param name="expanded">expanded state</param>
        internal void CallbackUpdateExpanded(UserControlElementItemData itemData, bool expanded)
        {
            // Without subscribers the request is dropped, so an Expanded assignment outside an
            // update has no effect.
            if (UpdateExpanded != null)
            {
                UpdateExpanded(itemData, expanded);
            }
        }

        #region notify update structs

        /// <summary>
        /// Each notification stores its item or tree as Sender; the properties cast it back.
        /// NotifyUpdate reacts to the notification type only.
        /// </summary>
        public class NotifyUpdateExpand : NotifyUpdateBase
        {
            public UserControlElementTreeItemData ItemData
            {
                get { return (UserControlElementTreeItemData)Sender; }
            }

            public NotifyUpdateExpand(UserControlElementTreeItemData itemData) : base(itemData) { }
        }

        public class NotifyUpdateCollapse : NotifyUpdateBase
        {
            public UserControlElementTreeItemData ItemData
            {
                get { return (UserControlElementTreeItemData)Sender; }
            }

            public NotifyUpdateCollapse(UserControlElementTreeItemData itemData) : base(itemData) { }
        }

        /// <summary>
        /// Symbol, move and level shifting notifications are queued without setting
        /// scrollBarReCalc; the non-empty queue alone forces the layout.
        /// </summary>
        public class NotifyUpdateExtendStateSymbolType : NotifyUpdateBase
        {
            public UserControlElementTreeItemData ItemData
            {
                get { return (UserControlElementTreeItemData)Sender; }
            }

            public NotifyUpdateExtendStateSymbolType(UserControlElementTreeItemData itemData) : base(itemData) { }
        }

        public class NotifyUpdateMoveNode : NotifyUpdateBase
        {
            public UserControlElementTreeItemData ItemData
            {
                get { return (UserControlElementTreeItemData)Sender; }
            }

            public NotifyUpdateMoveNode(UserControlElementTreeItemData itemData) : base(itemData) { }
        }

        public class NotifyUpdateLevelShifting : NotifyUpdateBase
        {
            public UserControlElementTree Tree
            {
                get { return (UserControlElementTree)Sender; }
            }

            public NotifyUpdateLevelShifting(UserControlElementTree tree) : base(tree) { }
        }

        #endregion

        /// <summary>
        /// Backs EnabledTree; the EnabledChanged handler and OnUpdateStyle recolour from this flag.
        /// </summary>
        private bool enabled;
        private void UserControlElementTree_EnabledChanged(object sender, EventArgs e)
        {
            UpdateBackColor();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // A zero delta moved nothing, so there is no repaint.
            if (e.Delta != 0)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Guard counter around the AdjustFormScrollbars call in CalcPosition, and the flag from
        /// NotifyUpdate that asks for that call after removals.
        /// </summary>
        private int recursionCount = 0;
        private bool itemsRemoved = false;

        private void UserControlElementTree_MouseClick(object sender, MouseEventArgs e)
        {
            // Right-clicking the empty tree area shows the element menu; item menus go through
            // ShowContextMenuForItem.
            if (e.Button == MouseButtons.Right)
            {
                ShowContextMenu(e);
            }
        }
        #region Generated Designer Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns imageListExtendState, so disposing it frees the image
            // list.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserControlElementTree));
            this.imageListExtendState = new System.Windows.Forms.ImageList(components);
            this.SuspendLayout();
            // 
            // imageListExtendState
            // 
            this.imageListExtendState.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListExtendState.ImageStream")));
            this.imageListExtendState.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListExtendState.Images.SetKeyName(0, "section_closed.bmp");
            this.imageListExtendState.Images.SetKeyName(1, "section_opened.bmp");
            // 
            // UserControlElementTree
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoScroll = true;
            this.Name = "UserControlElementTree";
            this.Size = new System.Drawing.Size(377, 327);
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(UserControlElementTree_Scroll);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(UserControlElementTree_MouseClick);
            this.ResumeLayout(false);

        }

        #endregion

        private ImageList imageListExtendState;
    }
}
