using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace utilUIDotNet.UserControls {
    /// <summary>
    /// Provides the Base for all User Control Tables
    /// all Tables could have the properties to Enable scrolling.
    /// To set Table Headers or Row Headers use the  Columns and Rows Property input 
    /// for both the Type: 
    /// <see cref="UserControlElementTableItemCollection"/>
    /// to fill the last column or row of this Properties with a Table or a List, 
    /// see how to fill the Property 
    /// <see cref="UserControlElementTableItemCollection"/> 
    /// </summary>
    /// <remarks> 
    /// The Property <seealso cref="UserControlElementTable.Columns"/>
    /// must have the same count of Columns as the Property <seealso cref="UserControlElementTable.Rows"/>
    /// has rows.<br/>
    /// To fill the columns and rows with a table the Property must be filled like this<br/>
    /// this.tableXXX.Rows.AddRangeList(this.treeTypen);<br/>
    /// this.tableXXX.Rows.AddRangeTable(this.gridControlTypen);<br/>
    /// 
    /// this.tableXXX.Columns.AddRangeList(this.treeEigenschaften);<br/>
    /// this.tableXXX.Columns.AddRangeTable(this.gridControlEigenschaften);<br/>
    /// TO FILL THE COLUMNS AND ROWS WITH A LIST INCLUDED IN AN USERCONTROLELEMENTTABLEITEM
    /// Example:
    /// first of all you need to create some Table items with List derived child elements like UserControlElementTableItemDatum/>
    /// <code>
    /// private UserControlElementTableItem createTable(int dim) {
    ///     List<UserControlElementTableItemDatum> projStatusDataItems = createListData(dim);
    ///     UserControlElementTableItem projStatusTableItem = new UserControlElementTableItem(projStatusDataItems);
    ///     UserControlElementTable projStatusTable = new UserControlElementTable();
    ///     Size tableSize = new Size(140 + 50 * dim, 23+3);
    ///     UserControlElementTableItemDatum nameColumn = new UserControlElementTableItemDatum("");
    ///     
    ///     projStatusTable.Size = tableSize;
    ///     projStatusTable.ColumnHeight = 23;
    ///     projStatusTable.Columns.AddRangeList(projStatusDataItems);
    ///     projStatusTable.Rows.Add(nameColumn);
    ///     projStatusTable.Columns.AddRangeList(projStatusDataItems);
    ///     projStatusTableItem.ChildTable.Add(projStatusTable);
    ///     this.Items.Add(projStatusTableItem);
    ///     this.tblProjStatus = projStatusTableItem;
    ///     return projStatusTableItem;
    /// }
    /// </code>
    /// ALTERNATIVLY AN ARRAY CAN BE USED TO GENERATE A UserControlElementTable
    /// <seealso cref="UserControlElementTableItemCollection.AddRangeList(IEnumerable{UserControlElementTableItemData})"/>
    /// </remarks>
    [ToolboxItem(false)]
    public class UserControlElementTable : UserControlElement {
        /// <summary>
        /// Represents the Event than the Visibility Property for 
        /// the Headers column | row header have been changed to prevoiusy set Value
        /// </summary>
        public class NotifyUpdateColumnHeader : NotifyUpdateBaseTable {
            /// <summary>
            /// Constructor for the Class to associate a <seealso cref="UserControlElementTable"/> Instance 
            /// to a NotifyUpdate Event
            /// </summary>
            /// <param name="table"><seealso cref="UserControlElementTable"/></param>
            /// <see cref="UserControlElementTable.ShowRows"/>
            /// <see cref="UserControlElementTable.ShowColumns"/>
            public NotifyUpdateColumnHeader(UserControlElementTable table) :base(table) { }
        }
        /// <summary>
        /// Represents the Event than the Visibility Property for 
        /// the Headers column | row header have been changed to prevoiusy set Value
        /// </summary>
        public class NotifyUpdateRowHeader : NotifyUpdateBaseTable {
            /// <summary>
            /// Constructor for the Class to associate a <seealso cref="UserControlElementTable"/> Instance 
            /// to a NotifyUpdate Event
            /// </summary>
            /// <param name="table"><seealso cref="UserControlElementTable"/></param>
            /// <see cref="UserControlElementTable.ShowRows"/>
            /// <see cref="UserControlElementTable.ShowColumns"/>
            public NotifyUpdateRowHeader(UserControlElementTable table) : base(table) { }
        }
        /// <summary>
        /// Represents the Event that the order of the items of the table has changed
        /// </summary>
        public class NotifyUpdateItemOrder : NotifyUpdateBaseTable {
            /// <summary>
            /// Constructor for the Class to associate a <seealso cref="UserControlElementTable"/> Instance 
            /// to a NotifyUpdate Event
            /// </summary>
            /// <param name="table"><seealso cref="UserControlElementTable"/></param>
            public NotifyUpdateItemOrder(UserControlElementTable table) : base(table) { }
        }
        /// <summary>
        /// Base Class to Associate a <seealso cref="UserControlElementTable"/> Instance to a NotifyUpdate Event
        /// </summary>
        public class NotifyUpdateBaseTable : NotifyUpdateBase {
            /// <summary>
            /// Returns the Instance of the <seealso cref="UserControlElementTable"/>!
            /// </summary>
            public UserControlElementTable Table {
                // Sender is the table passed to the constructor.
                get { return (UserControlElementTable) Sender; }
            }
            /// <summary>
            /// Constructor for the Class to associate a <seealso cref="UserControlElementTable"/> Instance 
            /// to a NotifyUpdate Event
            /// </summary>
            /// <param name="table"><seealso cref="UserControlElementTable"/></param>
            /// <see cref="UserControlElementTable.ShowRows"/>
            /// <see cref="UserControlElementTable.ShowColumns"/>
            public NotifyUpdateBaseTable(UserControlElementTable table) : base(table) { }
        }
        /// <summary>
        /// Base Class to Associate a
        /// <seealso cref="UserControlElementTableItemData"/> Instance 
        /// with a  NotifyUpdate Event
        /// </summary>
        public class NotifyUpdateBaseTableItemData : NotifyUpdateBase {
            /// <summary>
            /// Returns the Instance of the <seealso cref="UserControlElementTableItemData"/>!
            /// </summary>
            public UserControlElementTableItemData ItemData {
                // Sender is the item data passed to the constructor.
                get { return (UserControlElementTableItemData) Sender; }
            }
            /// <summary>
            /// Constructor for the Class to associate a
            /// <seealso cref="UserControlElementTableItemData"/> Instance with a
            /// NotifyUpdate Event
            /// </summary>
            /// <param name="itemData"><seealso cref="UserControlElementTableItemData"/></param>
            public NotifyUpdateBaseTableItemData(UserControlElementTableItemData itemData) : base(itemData) { }
        }
        /// <summary>
        /// Class to Associate a <seealso cref="UserControlElementTableItemData"/> Instance 
        /// with a Move Node NotifyUpdate Event
        /// </summary>
        public class NotifyUpdateMoveNode : NotifyUpdateBaseTableItemData {
            /// <summary>
            /// Constructor for the Class to associate a
            /// <seealso cref="UserControlElementTableItemData"/> Instance with a Move Node
            /// NotifyUpdate Event
            /// </summary>
            /// <param name="itemData"><seealso cref="UserControlElementTableItemData"/></param>
            public NotifyUpdateMoveNode(UserControlElementTableItemData itemData) : base(itemData) { }
        }
        /// <summary>
        /// Class to Associate a <seealso cref="UserControlElementTableItemData"/> Instance 
        /// with a Show Text NotifyUpdate Event
        /// </summary>
        public class NotifyUpdateShowText : NotifyUpdateBaseTableItemData {
            /// <summary>
            /// Constructor for the Class to associate a
            /// <seealso cref="UserControlElementTableItemData"/> Instance with a Show Text
            /// NotifyUpdate Event
            /// </summary>
            /// <param name="itemData"><seealso cref="UserControlElementTableItemData"/></param>
            public NotifyUpdateShowText(UserControlElementTableItemData itemData) : base(itemData) { }
        }
        /// <summary>
        /// Represents the shomn defaulf context menu for the base element table by this.ShowContextMenu(e);
        /// if this.ContextMenuStripTable is null. The context menu Element context Menu
        /// is the default context menu for the element inside the table.
        /// </summary>
        protected ContextMenuStrip ContextMenuStripElement {
            // Slot 0 of the two slots reserved in the constructor.
            get { return GetContextMenuStripItem(0);  } // called from the  clicked event of the element to get the set contextMenuStrip
            set { SetContextMenuStripItem(0, value); } // called from overridden class to show a specific Context Menu
        }
        /// <summary>
        /// Represents the shomn default context menu for every element inside the table
        /// by this.BaseElement.ShowContextMenu(e);
        /// if
        /// this.BaseElement.ContextMenuStrip is null.
        /// </summary>
        protected ContextMenuStrip ContextMenuStripElementItem {
            // Slot 1 of the two slots reserved in the constructor.
            get { return GetContextMenuStripItem(1);  } // called from the  clicked event of the element to get the set contextMenuStrip
            set { SetContextMenuStripItem(1, value); } // called from overridden class to show a specific Context Menu
        }
        /// <summary>
        /// Shows the Context Menu if the
        /// <see cref="UserControlElementTable.ContextMenuStripElement"/> is set.
        /// </summary>
        /// <param name="e">Value passed from the click event mouse args.</param>
        internal void ShowContextMenu(MouseEventArgs e) {
            if(ContextMenuStripElement != null) {
                // The menu opens at the current cursor position, not at the event's location.
                // Nothing is shown when no menu is set.
                this.ShowContextMenu(Control.MousePosition, ContextMenuStripElement);
            }
        }
        /// <summary>
        /// Shows the Context Menu if the
        /// <see cref="UserControlElementTable.ContextMenuStripElementItem"/> is set.
        /// </summary>
        internal void ShowContextMenuForItem(UserControlElementTableItem sourceItem, MouseEventArgs e) {
            if(ContextMenuStripElementItem != null && sourceItem != null) {
                // Nothing is shown unless both the item menu and the source item are set.
                sourceItem.ShowContextMenu(Control.MousePosition, ContextMenuStripElementItem);
            }
        }
        private UserControlElementTableItemCollection columns;
        private UserControlElementTableItemCollection rows;
        private List<UserControlElementItemVSplitter> vSplitter;
        private List<UserControlElementItemHSplitter> hSplitter;
        private List<NotifyUpdateBase> notifyUpdateList;
        Rectangle displayRectangle;
        private Size size;
        private int vScrollPosition;
        private int vScrollPositionNew;
        private bool vScrollBarEnabled;
        private bool vScrollBarVisible;
        private int hScrollPosition;
        private int hScrollPositionNew;
        private int hScrollPositionGrid;
        private bool hScrollBarEnabled;
        private bool hScrollBarVisible;
        private bool scrollBarReCalc;
        private bool enabled;
        private bool heightChanged;
        private bool widthChanged;
        private DockingPosition columnPosition;
        private bool showColumns;
        private bool showRows;
        private bool showGrid;
        private int columnHeight;
        private int rowWidth;
        /// <summary>
        /// The count of visible items found in the last calculation of the item positions
        /// </summary>
        public int VisibleCount;
        /// <summary>
        /// Set or gets the Enable/Disable status of the element table in general
        /// </summary>
        public bool EnabledTable {
            get { return enabled; }
            set {
                // Only the background colour changes. Control.Enabled is left untouched, so input
                // is still accepted.
                if(enabled != value) {
                    this.enabled = value;
                    if (value) {
                        this.BackColor = utilUI.Colors.ActiveManagerBackground;
                    } else {
                        this.BackColor = utilUI.Colors.InActiveManagerBackground;
                    }
                    this.Refresh();
                }
            }
        }
        /// <summary>
        /// Gets the Although read-only, the
        /// <see cref="UserControlElementTableItemCollection"/> instance that stores the columns
        /// of the table.
        /// <remarks>
        /// Can only be filled by adding
        /// <seealso cref="UserControlElementTableItemData"/>
        /// or
        /// <seealso cref="UserControlElementTable"/>.
        /// To fill the last column of the element table use
        /// <see cref="UserControlElementTableItemCollection.AddRangeList(IEnumerable{UserControlElementTableItemData})"/>
        /// which is the shortest way to add a list of items to the last column of the element table
        /// or
        /// <see cref="UserControlElementTableItemCollection.Add(UserControlElementTable)"/>or
        /// <see cref="UserControlElementTableItemCollection.AddRangeTable(IEnumerable{UserControlElementTable})"/>
        /// to add elements for table associated with an existing element table column
        /// <example>
        /// <code>
        /// private UserControlElementTableItem createTable(int dim) {
        ///     List&lt;UserControlElementTableItemDatum> projStatusDataItems = createListData(dim);
        ///     UserControlElementTableItem projStatusTableItem = new UserControlElementTableItem(projStatusDataItems);
        ///     UserControlElementTable projStatusTable = new UserControlElementTable();
        ///     Size tableSize = new Size(140 + 50 * dim, 23+3);
        ///     UserControlElementTableItemDatum nameColumn = new UserControlElementTableItemDatum("");
        ///     
        ///     projStatusTable.Size = tableSize;
        ///     projStatusTable.ColumnHeight = 23;
        ///     projStatusTable.Columns.AddRangeList(projStatusDataItems);
        ///     projStatusTable.Rows.Add(nameColumn);
        ///     projStatusTable.Columns.AddRangeList(projStatusDataItems);
        ///     projStatusTableItem.ChildTable.Add(projStatusTable);
        ///     this.Items.Add(projStatusTableItem);
        ///     this.tblProjStatus = projStatusTableItem;
        ///     return projStatusTableItem;
        /// }
        /// </code>
        /// </example>
        /// </remarks>
        /// <see cref="UserControlElementTableItemCollection.AddRangeList(IEnumerable{UserControlElementTableItemData})"/>
        /// <see cref="UserControlElementTableItemCollection.Add(UserControlElementTable)"/>
        /// <see cref="UserControlElementTableItemCollection.AddRangeTable(IEnumerable{UserControlElementTable})"/>
        public UserControlElementTableItemCollection Columns { 
            get { return columns; }
        }
        /// <summary>
        /// Gets the Although read-only, the
        /// <see cref="UserControlElementTableItemCollection"/> instance that stores the rows
        /// of the table.
        /// <remarks>
        /// Can only be filled by adding
        /// <seealso cref="UserControlElementTableItemData"/>
        /// or
        /// <seealso cref="UserControlElementTable"/>.
        /// To fill the last row of the element table use
        /// <see cref="UserControlElementTableItemCollection.AddRangeList(IEnumerable{UserControlElementTableItemData})"/>
        /// which is the shortest way to add a list of items to the last row of the element table
        /// or
        /// <see cref="UserControlElementTableItemCollection.Add(UserControlElementTable)"/>or
        /// <see cref="UserControlElementTableItemCollection.AddRangeTable(IEnumerable{UserControlElementTable})"/>
        /// to add elements for table associated with an existing element table row
        /// </remarks>
        /// <see cref="UserControlElementTableItemCollection.AddRangeList(IEnumerable{UserControlElementTableItemData})"/>
        /// <see cref="UserControlElementTableItemCollection.Add(UserControlElementTable)"/>
        /// <see cref="UserControlElementTableItemCollection.AddRangeTable(IEnumerable{UserControlElementTable})"/>
        /// </summary>
        public UserControlElementTableItemCollection Rows { 
            get { return rows; }
        }
        /// <summary>
        /// Gets the Position of the Scrolling bar in Pixel vom top
        /// </summary>
        public int VerticalScrollPosition {
            get { return vScrollPosition; } 
        }
        /// <summary>
        /// Gets the Position of the Scrolling bar in Pixel vom left
        /// </summary>
        public int HorizontalScrollPosition {
            get { return hScrollPosition; }
        }
        /// <summary>
        /// Gets the area available for the items.
        /// </summary>
        public override Rectangle DisplayRectangle {
            get { return this.displayRectangle; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the EnabledTable shows a horizontal scroll bar.
        /// </summary>
        public bool HorizontalScrollEnabled { 
            get { return this.hScrollBarEnabled; }
            set { 
                this.hScrollBarEnabled = value; 
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the EnabledTable shows a vertical scroll bar.
        /// </summary>
        public bool VerticalScrollEnabled { 
            get { return this.vScrollBarEnabled; }
            set {
                this.vScrollBarEnabled = value;
            }
        }
        /// <summary>
        /// Gets or sets whether the 
        /// <see cref="UserControlElementTable.Columns"/>
        /// are placed on top or bottom of the 
        /// <seealso cref="UserControlElementTable"/>.
        /// </summary>
        public DockingPosition ColumnPosition { 
            get { return this.columnPosition; } 
            set {
                // No equality check here: every assignment raises a column header notification and
                // forces a full recalculation.
                this.columnPosition = value;
                this.NotifyUpdate(new NotifyUpdateColumnHeader(this));
                this.Update();
            }
        }
        /// <summary>
        /// Gets or sets whether the 
        /// <see cref="UserControlElementTable.Columns"/>
        /// are shown on the
        /// <seealso cref="UserControlElementTable"/>.
        /// </summary>
        public bool ShowColumns {
            get { return this.showColumns; }
            set {
                if(this.showColumns != value) {
                    this.showColumns = value;
                    this.NotifyUpdate(new NotifyUpdateColumnHeader(this));
                    this.Update();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the 
        /// <see cref="UserControlElementTable.Rows"/>
        /// are shown on the
        /// <seealso cref="UserControlElementTable"/>.
        /// </summary>
        public bool ShowRows {
            get { return this.showRows; }
            set {
                if(this.showRows != value) {
                    this.showRows = value;
                    this.NotifyUpdate(new NotifyUpdateRowHeader(this));
                    this.Update();
                }
            }
        }
        /// <summary>
        /// Gets or sets the height of the 
        /// <see cref="UserControlElementTable.Columns"/>
        /// area in pixel.
        /// </summary>
        public int ColumnHeight {
            get { return this.columnHeight; }
            set {
                if(this.columnHeight != value) {
                    this.columnHeight = value;
                    this.NotifyUpdate(new NotifyUpdateColumnHeader(this));
                    this.Update();
                }
            }
        }
        /// <summary>
        /// Gets or sets the width of the 
        /// <see cref="UserControlElementTable.Rows"/>
        /// area in pixel.
        /// </summary>
        public int RowWidth {
            get { return this.rowWidth; }
            set {
                if(this.rowWidth != value) {
                    this.rowWidth = value;
                    this.NotifyUpdate(new NotifyUpdateRowHeader(this));
                    this.Update();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether a Grid should be shown. The grid is only visible 
        /// between two <seealso cref="UserControlElementTableItem"/> elements 
        /// if those items are visible too.
        /// </summary>
        public bool ShowGrid {
            get { return this.showGrid; }
            set {
                if(this.showGrid != value) {
                    this.showGrid = value;
                    // The grid change is reported as a row header change. Both header
                    // notifications trigger the same recalculation.
                    this.NotifyUpdate(new NotifyUpdateRowHeader(this));
                    this.Update();
                }
            }
        }
        /// <summary>
        /// Gets the maximun count of items in the <seealso cref="UserControlElementTableItemCollection"/>
        /// of Rows or Columns. This is the number of rows or columns needed to show all items 
        /// of the specified Table.
        /// </summary>
        public int ColumnMaxCount {
            // Counts the longest item collection. Rows are used whenever they exist, because every
            // column needs an item for each row index.
            get {
                int count = 0;
                if (this.rows != null) {
                    foreach (UserControlElementTableItemData uceti in rows) {
                        if(uceti != null && uceti.Items != null)
                            if (count < uceti.Items.Count)
                                count = uceti.Items.Count;
                    }
                }
                else {
                    foreach (UserControlElementTableItemData uceti in columns) {
                        if (uceti != null || uceti.Items != null)
                            if (count < uceti.Items.Count)
                                count = uceti.Items.Count;
                    }
                }
                return count;
            }
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imageListExtendState;
        private VScrollBar vScrollBar;
        private HScrollBar hScrollBar;
        /// <summary>
        /// Constructor for the UserControlElementTable
        /// </summary>
        public UserControlElementTable() {
            // Reserves the two context menu slots used by ContextMenuStripElement (0) and
            // ContextMenuStripElementItem (1). It is set before the designer code runs.
            ContextMenuStripCount = 2;
            InitializeComponent();
            this.columns = new UserControlElementTableItemCollection(this);
            this.rows = new UserControlElementTableItemCollection(this);
            this.vSplitter = new List<UserControlElementItemVSplitter>();
            this.hSplitter = new List<UserControlElementItemHSplitter>();
            this.notifyUpdateList = new List<NotifyUpdateBase>();
            // Serves as the display area until the first CalcPosition computes the real one.
            this.displayRectangle = this.ClientRectangle;
            this.size = new Size();
            this.heightChanged = false;
            this.widthChanged = false;
            this.vScrollPosition = 0;
            this.vScrollPositionNew = 0;
            this.vScrollBarEnabled = true;
            this.vScrollBarVisible = false;
            this.hScrollPosition = 0;
            this.hScrollPositionNew = 0;
            this.hScrollPositionGrid = 0;
            this.hScrollBarEnabled = true;
            this.hScrollBarVisible = false;
            this.scrollBarReCalc = false;
            // The system scroll bar sizes replace the fixed 21 px set by the designer.
            vScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
            hScrollBar.Height = SystemInformation.HorizontalScrollBarHeight;
            this.EnabledChanged += new System.EventHandler(this.UserControlElementTable_EnabledChanged);
            columnPosition = DockingPosition.Top;
            this.showColumns = true;
            this.showRows = true;
            this.showGrid = true;
            this.rowWidth = 0;
            this.columnHeight = 0;
        }

        private void HideItems(UserControlElementTableItemCollection items) {
            foreach (UserControlElementTableItemData childItem in items) {
                childItem.Visible = false;
                HideItems(childItem.Items);
            }
        }

        private UserControlElementTableItemData GetRowFrom(
            int rowIndex, UserControlElementTableItemData tableItemData) {
            int colIndex = -1;
            if(this.rows != null && tableItemData != null) {
                UserControlElementTableItemData uceti = this.rows[rowIndex];
                if (tableItemData.ParentCollection != null) {
                    colIndex = tableItemData.ParentCollection.IndexOf(tableItemData);
                }
                if(uceti != null && uceti.Items != null) {
                    return uceti.Items[colIndex];
                }
            }
            return null;
        }

        private void CreateHSplitterList(int count) {
            UserControlElementItemHSplitter uc = null;
            if(count >= 0) {
                // Splitters are only ever added, never removed. Extra ones are hidden and reused
                // when the count grows again.
                while(count > hSplitter.Count) {
                    uc = new UserControlElementItemHSplitter();
                    uc.Height = 1;
                    uc.SplitterMoved += this.hSplitterItem_SplitterMoved;
                    hSplitter.Add(uc);
                    // Each splitter is a child control of the table, so it is laid out and
                    // disposed with it.
                    this.Controls.Add(uc);
                }
                for (; count < hSplitter.Count; count++) {
                    uc = hSplitter[count];
                    if (uc != null)
                        uc.Visible = false;
                }
            }
        }

        private void CreateVSplitterList(int count) {
            UserControlElementItemVSplitter uc = null;
            if(count >= 0) {
                while(count > vSplitter.Count) {
                    uc = new UserControlElementItemVSplitter();
                    uc.Width = 2;
                    uc.SplitterMoved += this.vSplitterItem_SplitterMoved;
                    vSplitter.Add(uc);
                    this.Controls.Add(uc);
                }
                // count is reused as the index of the first surplus splitter to hide.
                for (; count < vSplitter.Count; count++) {
                    uc = vSplitter[count];
                    if (uc != null)
                        uc.Visible = false;
                }
            }
        }

        private UserControlElementItemHSplitter GetHSplitter(int index) {
            UserControlElementItemHSplitter uc = null;
            if (index >= 0 && index < hSplitter.Count) {
                uc = hSplitter[index];
                uc.Left = 0;
                // Settings are reapplied on every call. The splitter is shown only when both the
                // grid and the columns are shown.
                uc.Visible = (this.showGrid && this.showColumns && this.columns != null);
                uc.SplitterStyle = SplitterStyles.Solid;
                uc.Movable = false;
            }
            return uc;
        }

        private void SetVSplitter(int index, int minPos, int maxPos, ref Point pos) {
            UserControlElementItemVSplitter uc = null;
            if(index >= 0 && index < vSplitter.Count) {
                uc = vSplitter[index];
                uc.Left = pos.X;
                uc.SetPosRange(minPos, maxPos);
                uc.Top = 0;
                uc.Height = this.Height;
                // The first splitter may sit left of the display area because the display area
                // begins after the row headers. Later splitters are hidden once they scroll under
                // the row headers.
                int minLeft = (index>0 ?( displayRectangle.Left) : 0 );
                if (uc.Left >= displayRectangle.Right || uc.Left < minLeft) {
                    uc.Visible = false;
                }
                else {
                    uc.Visible = this.showGrid;
                }
                uc.SplitterStyle = SplitterStyles.Solid;
                // Only a visible splitter takes up width, so hidden splitters do not shift the
                // following columns.
                if (uc.Visible)
                    pos.X += uc.Width;
            }
        }

        private void VSplitterLengthUpdate() {
            int vsplitterLength = 0;
            if(this.rows!=null)
                vsplitterLength += this.rows.Count;
            if(this.columns!=null)
                vsplitterLength += this.columns.Count;
            for(int i = vsplitterLength; i<vSplitter.Count; i++) {
                this.vSplitter[i].Visible = false;
            }
        }

        private void hSplitterItem_SplitterMoved(UserControlElementItemHSplitter splitter, int newPosY) {
        }

        private void vSplitterItem_SplitterMoved(UserControlElementItemVSplitter splitter, int newPosX) {
            int posIndex = vSplitter.IndexOf(splitter);
            if(posIndex > 0) {
                // splitter k follows column k-1 when there is exactly one row collection, since
                // splitter 0 follows the row header. The new width is measured from the column's
                // left edge: newPosX 250 at Location.X 150 gives 100.
                if((posIndex - 1) < columns.Count) {
                    UserControlElementTableItemData uceti = columns[posIndex-1];
                    if(uceti!=null) {
                        uceti.Size = new Size(newPosX - uceti.Location.X, uceti.Size.Height);
                        // The resize is queued like any other resize, so the next refresh
                        // recomputes scroll bars and positions.
                        NotifyUpdate(new NotifyUpdateResize(uceti));
                    }
                }
            }
        }
        /// <summary>
        /// Calculates the height of a row or the columns of a specified index.
        /// Every Height of every <seealso cref="UserControlElementTableItem"/>
        /// will be taken into account.
        /// </summary>
        /// <param name="index">Index of row</param>
        /// <returns>the calculated maximum height of the specified row</returns>
        private int GetRowHeight(int index) {
            int maxHeight = 0;
            try {
                // The row height is the tallest item at this index across all row collections and
                // all columns.
                foreach (UserControlElementTableItemData uceti in rows) { 
                    if(uceti.Items != null && uceti.Items[index] != null) {
                        if (maxHeight < uceti.Items[index].Size.Height) {
                            maxHeight = uceti.Items[index].Size.Height;
                        }
                    }
                }
                foreach (UserControlElementTableItemData uceti in this.columns) {
                    if (uceti.Items != null && uceti.Items[index] != null) {
                        if (maxHeight < uceti.Items[index].Size.Height) {
                            maxHeight = uceti.Items[index].Size.Height;
                        }
                    }
                }
            }catch(Exception e) {
                // Any failure while reading item sizes is rethrown as ApplicationException
                // carrying this type's full name, with the original as inner exception.
                throw new ApplicationException(this.GetType().FullName,e);
            }
            return maxHeight;
        }
        private int GetRowHeight(UserControlElementTableItemData itemDataRow) {
            if(itemDataRow != null && this.rows != null) {
                int index = -1;
                // Returns the height of the row index at which the item is found in any row
                // collection, or 0 when it is not found.
                for (int i = 0; i < this.rows.Count && index == -1; i++) {
                    if (this.rows[i].Items != null)
                        index = this.rows[i].Items.IndexOf(itemDataRow);
                    if (index != -1)
                        return GetRowHeight(index);
                }
            }
            return 0;
        }
        /// <summary>
        /// Calculates the width of the rows or the tables width.
        /// Every width of every <seealso cref="UserControlElementTableItem"/>
        /// will be taken into account.
        /// </summary>
        /// <returns>the calculated maximum with of the rows or the tables width</returns>
        private int GetRowsWidth() {
            int width = 0;
            if(this.rows != null && this.rows.Count>0) {
                int index = 0;
                foreach(UserControlElementTableItemData uceti in this.rows) {
                    width += uceti.Size.Width;
                    if (showGrid){
                        if(index < vSplitter.Count) {
                            UserControlElementItemVSplitter us = vSplitter[index];
                            // Only visible splitters add width, matching SetVSplitter, which
                            // advances only past visible ones.
                            if (us.Visible) {
                                width += us.Width;
                            }
                        }
                    }
                    index++;
                }
            }
            return width;
        }
        /// <summary>
        /// Calculates the height of the Table.
        /// Every height of every <seealso cref="UserControlElementTableItem"/>
        /// will be taken into account.
        /// </summary>
        /// <returns>the calculated height of the Table</returns>
        private int CalcAllItemsHeight() {
            UserControlElementTableItemCollection longestItems = null;
            int count = 0;
            int sumRowHeights = 0;
            if (this.rows != null) {
                foreach (UserControlElementTableItemData uceti in this.rows) {
                    if (uceti != null && uceti.Items != null) {
                        // The longest item collection decides how many row indexes are summed.
                        // Each index adds the tallest item at that index, so heights 20, 25 and 20
                        // give 65.
                        if (longestItems == null || longestItems.Count < uceti.Items.Count) {
                            longestItems = uceti.Items;
                        }
                    }
                }
            }
            else {
                foreach (UserControlElementTableItemData uceti in this.columns) {
                    if (uceti != null || uceti.Items != null) {
                        if (longestItems == null || longestItems.Count < uceti.Items.Count) {
                            longestItems = uceti.Items;
                        }
                    }
                }
            }
            if(longestItems != null) {
                for(count = 0; count < longestItems.Count; count++) {
                    sumRowHeights += GetRowHeight(count);
                }
            }
            return sumRowHeights;
        }
        /// <summary>
        /// Calculates the width of the Table.
        /// Every width of every <seealso cref="UserControlElementTableItem"/>
        /// will be taken into account.
        /// </summary>
        /// <returns>the calculated width of the Table</returns>
        private int CalcAllItemsWidth() {
            int sumColumns = 0;
            int rowWidth =0;
            UserControlElementItemVSplitter  vs = null;
            if(this.rows != null) {
                rowWidth = rows.Count;
            }
            foreach(UserControlElementTableItemData uceti in this.columns) {
                if(uceti!= null) {
                    sumColumns += uceti.Size.Width;
                    // The first rows.Count splitters follow the row headers, so column splitters
                    // start at index rows.Count. Each one adds its width whether or not it is
                    // visible. With one row collection, three 100 px columns and 2 px splitters,
                    // the total is 306.
                    if (rowWidth >= 0 && rowWidth < vSplitter.Count) {
                        vs = vSplitter[rowWidth];
                        sumColumns += vs.Width;
                        rowWidth++;
                    }
                }
            }
            return sumColumns;
        }
        private void CalcItemPosition() {
            if(columns == null || rows == null || (columns.Count <= 0 && rows.Count <= 0)) {
                return;
            }
            UserControlElementTableItemData uceti = null;
            UserControlElementItemHSplitter uchs = null;
            Point basePoint = new Point(0, 0);
            // Items start shifted up by the requested vertical scroll position. Row and column
            // headers are placed from basePoint and do not move vertically.
            Point point = new Point(0,-vScrollPositionNew);
            Size currentSize = new Size(0, 0);
            int colHeight = 0;
            bool visible = true;
            int splitterPos = 0;
            int itemWidth = 0;
            uchs = GetHSplitter(0);
            if (showColumns) {
                colHeight = columnHeight;
            }
            if(columnPosition == DockingPosition.Top) {
                point.Y += colHeight;
                if(uchs!=null && uchs.Visible) {
                    uchs.Top = colHeight;
                    point.Y += uchs.Height;
                }
            }
            else {
                // With columns at the bottom the header sits above the horizontal scroll bar, and
                // the horizontal splitter sits directly above the header.
                basePoint.Y = this.ClientRectangle.Height - colHeight;
                if (hScrollBar.Visible) {
                    basePoint.Y -= hScrollBar.Height;
                }
                if(uchs!=null && uchs.Visible) {
                    uchs.Top = basePoint.Y - uchs.Height;
                }
            }
            if(showRows) {
                currentSize.Width = rowWidth;
            }
            foreach(UserControlElementTableItemData uceti1 in this.rows) {
                if(uceti1!=null) {
                    currentSize.Height = colHeight;
                    if (!uceti1.Location.Equals(basePoint)) uceti1.Location = basePoint;
                    if (!uceti1.Size.Equals(currentSize)) uceti1.Size = currentSize;
                    foreach(UserControlElementTableItemData uceti2 in uceti1.Items) {
                        if(uceti2!=null) {
                            currentSize.Height = GetRowHeight(uceti2);
                            if (!uceti2.Location.Equals(point)) uceti2.Location = point;
                            if (!uceti2.Size.Equals(currentSize)) uceti2.Size = currentSize;
                            // A row item counts as visible only when it lies entirely inside the
                            // display area. Partly covered rows are hidden.
                            visible = (point.Y >= this.displayRectangle.Top
                                && !(point.Y + currentSize.Height > this.displayRectangle.Bottom));
                            
                            if(showRows && currentSize.Height != 0 && visible) {
                                uceti2.Visible = true;
                                ++VisibleCount;
                            }
                            else {
                                uceti2.Visible = false;
                            }
                            point.Y += currentSize.Height;
                        }
                    }
                    if(showRows && showColumns && currentSize.Height!=0) {
                        uceti1.Visible = true;
                        ++VisibleCount;
                    }
                    else {
                        uceti1.Visible = false;
                    }
                    basePoint.X += currentSize.Width;
                    // vSplitter holds one splitter per row collection, created by CreateVSplitterList
                    // in CalcPosition, while the grid is shown; none before a grid was shown.
                    if (splitterPos < vSplitter.Count) {
                        this.vSplitter[splitterPos].Movable = false;
                        if (vSplitter[splitterPos].Visible) {
                            vSplitter[splitterPos].Visible = showRows;
                        }
                    }
                    // Minimum and maximum are both the current edge, so the splitters after row
                    // headers cannot change the row width.
                    SetVSplitter(splitterPos++, basePoint.X, basePoint.X, ref basePoint);
                } 
            }
            // Only columns shift by the horizontal grid offset. Row headers placed above stay
            // fixed at the left.
            basePoint.X -= hScrollPositionGrid;
            foreach (UserControlElementTableItemData uceti1 in this.columns) {
                if (uceti1 != null) {
                    if (!uceti1.Location.Equals(basePoint)) uceti1.Location = basePoint;
                    uceti1.Size = new Size(uceti1.Size.Width, colHeight);
                    itemWidth = uceti1.ItemWidth;

                    // A column counts as visible when it starts inside the display area, so none
                    // is drawn over the row headers. Its cells must still fit vertically.
                    visible = (basePoint.X >= this.displayRectangle.Left && basePoint.X < this.displayRectangle.Right);
                    point.X = basePoint.X;
                    currentSize.Width = uceti1.Size.Width;

                    foreach (UserControlElementTableItemData uceti2 in uceti1.Items) {
                        if (uceti2 != null ) {
                            // A cell takes its height and vertical position from the item at the
                            // same index in the last row collection, which keeps cells aligned
                            // with the row headers.
                            uceti = GetRowFrom(rows.Count-1, uceti2);
                            if(uceti!=null) {
                                currentSize.Height = uceti.Size.Height;
                                point.Y = uceti.Location.Y;
                                if (!uceti2.Location.Equals(point)) uceti2.Location = point;
                                if (!uceti2.Size.Equals(currentSize)) uceti2.Size = currentSize;
                                if(itemWidth < uceti2.ItemWidth) {
                                    itemWidth = uceti2.ItemWidth;
                                }
                                // The collection's EmptyItem is positioned but never shown.
                                if (visible && uceti2 != uceti1.Items.EmptyItem) {
                                    if (uceti2.Size.Height != 0 && point.Y >= this.displayRectangle.Top
                                            && point.Y + currentSize.Height <= this.displayRectangle.Bottom) {
                                        uceti2.Visible = true;
                                        ++VisibleCount;
                                    }
                                    else {

                                        uceti2.Visible = false;
                                    }
                                }
                                else {
                                    uceti2.Visible = false;
                                }
                            }
                        }
                    }
                    if(showColumns && visible) {
                        uceti1.Visible = true;
                        ++VisibleCount;
                    }
                    else {
                        uceti1.Visible = false;
                    }

                    basePoint.X += currentSize.Width;
                    
                    // The splitter right of a column can be dragged between the column's minimum
                    // width and the widest item in it.
                    SetVSplitter(splitterPos++, (uceti1.Location.X + uceti1.MinimumWidth), (uceti1.Location.X + itemWidth), ref basePoint);
                }
            }
            VSplitterLengthUpdate();
            if (uchs != null && splitterPos > 0 && splitterPos <= vSplitter.Count) {
                // The horizontal splitter spans up to the right edge of the last placed vertical
                // splitter.
                uchs.Width = vSplitter[splitterPos - 1].Right;
            }
        }

        /* 
         *    vSplitter[posIndex]    |    cols    |   vSplitter[posIndex+1]
         *    vSplitter[posIndex]   |  Position of the item 
         *    IS THE SITUATION WHEN SET THE vsplitter[posIndex] POSITION
         */

        private void CalcPosition() {
            int itemsHeight = 0;
            int vSplitterCount = 0;
            int clientheight = 0, clientwidth = 0;
            int columnsHeight =0, rowsWidth =0;
            bool reCalcPos = false;
            UserControlElementItemHSplitter uchs = null;
            if (showGrid) {
                if (rows != null)
                    vSplitterCount = rows.Count;
                if (columns != null)
                    vSplitterCount += columns.Count;
            }

            CreateVSplitterList(vSplitterCount);
            // At most one horizontal splitter exists. It separates the column header from the
            // items and is created only when there are columns.
            CreateHSplitterList((this.columns.Count > 0 ? 1 : 0));

            uchs = GetHSplitter(0);
            
            if(showRows) rowsWidth = GetRowsWidth();
            if(showColumns) columnsHeight = columnHeight;
            if(uchs != null && uchs.Visible) {
                columnsHeight += uchs.Height;
            }
            clientheight = this.ClientSize.Height - columnsHeight;
            clientwidth = this.ClientSize.Width - rowsWidth;
            itemsHeight = CalcAllItemsHeight();
            // From here on vSplitterCount holds the total content width (column widths plus
            // splitters), not a splitter count.
            vSplitterCount = CalcAllItemsWidth();
            // Scroll bar visibility is only re-decided after a resize or a pending change.
            // Otherwise the previous decision is kept, and only the space it takes is subtracted.
            if (heightChanged || widthChanged || scrollBarReCalc || notifyUpdateList.Count > 0) {
                vScrollBarVisible = vScrollBarEnabled && (itemsHeight > clientheight && clientheight > 0);
                // The height alone may fit while the width does not. The horizontal bar then takes
                // away hScrollBar.Height, so the vertical bar is needed too. For example, items
                // 290 px high in a 300 px view still overflow once a 17 px horizontal bar appears.
                if (!vScrollBarVisible && vScrollBarEnabled && itemsHeight > (clientheight - hScrollBar.Height) && hScrollBarEnabled && vSplitterCount > (clientwidth - vScrollBar.Width)) {
                    vScrollBarVisible = true;
                }
                // A change in bar visibility forces the geometry block below and the item
                // repositioning to run on this pass.
                if (vScrollBarVisible != vScrollBar.Visible) {
                    scrollBarReCalc = true;
                }
                if(vScrollBarVisible) {
                    clientwidth -= vScrollBar.Width;
                }
                
                // Decided after the vertical bar width has been subtracted, so a vertical bar can
                // itself make the horizontal bar necessary.
                hScrollBarVisible = hScrollBarEnabled && (vSplitterCount > clientwidth && clientwidth > 0);
                if (hScrollBarVisible != hScrollBar.Visible) {
                    scrollBarReCalc = true;
                }
                if (hScrollBarVisible) {
                    clientheight -= hScrollBar.Height;
                }
            }
            else {
                if (hScrollBarVisible) {
                    clientheight -= hScrollBar.Height;
                }
                if (vScrollBarVisible) {
                    clientwidth -= vScrollBar.Width;
                }
            }
            // Clamp at 0 so a control smaller than its headers yields an empty display area, not a
            // negative size.
            if (clientheight < 0) {
                clientheight = 0;
            }
            if (clientwidth < 0) {
                clientwidth = 0;
            }
            if (heightChanged || scrollBarReCalc || notifyUpdateList.Count > 0 || vScrollPosition != vScrollPositionNew) {
                if (vScrollPositionNew > 0) {
                    if (clientheight > (itemsHeight - vScrollPositionNew)) {
                        vScrollPositionNew = itemsHeight - clientheight;
                        if (vScrollPositionNew < 0) {
                            vScrollPositionNew = 0;
                            vScrollBar.Value = 0;
                        }
                    } else {
                        if (clientheight >= itemsHeight) {
                            vScrollPositionNew = 0;
                            vScrollBar.Value = 0;
                        }
                    }
                }
                reCalcPos = true;
            }

            if (widthChanged || scrollBarReCalc || notifyUpdateList.Count > 0 || hScrollPosition != hScrollPositionNew) {
                if(hScrollPositionNew > 0) {
                    if(clientwidth > (vSplitterCount - hScrollPositionNew)) {
                        // When the content right of the scroll position no longer fills the view,
                        // pull the position back so the content's right edge meets the view's
                        // right edge. With content 600 px, view 400 px and position 300, the
                        // position becomes 200.
                        hScrollPositionNew = vSplitterCount - clientwidth;
                        if (hScrollPositionNew < 0) {
                            hScrollPositionNew = 0;
                            hScrollBar.Value = 0;
                        }
                        // Columns move in whole SmallChange steps. With position 47 and
                        // SmallChange 20 the grid offset is 40.
                        hScrollPositionGrid = (int)Math.Round((double)hScrollPositionNew / hScrollBar.SmallChange) * hScrollBar.SmallChange;
                    }
                    if(clientwidth >= vSplitterCount) {
                        hScrollPositionNew = 0;
                        hScrollBar.Value = 0;
                    }
                }
                reCalcPos = true;
            }

            vScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
            vScrollBar.Left = this.ClientRectangle.Width - vScrollBar.Width;
            hScrollBar.Height = SystemInformation.HorizontalScrollBarHeight;
            hScrollBar.Top = this.ClientRectangle.Height - hScrollBar.Height;
            if (vScrollBarVisible) {
                if (heightChanged || vScrollBarVisible != vScrollBar.Visible || scrollBarReCalc) {
                    // position depend on placement of columns
                    if (columnPosition == DockingPosition.Top) {
                        // With columns at the top the bar starts below the column header area, so
                        // it spans only the item area.
                        vScrollBar.Top = this.ClientRectangle.Top + columnsHeight;
                    }
                    else {
                        vScrollBar.Top = this.ClientRectangle.Top;
                    }
                    vScrollBar.Height = clientheight;
                    vScrollBar.Minimum = 0;
                    // A page step equals the visible height, which also sets the highest reachable
                    // Value (Maximum minus LargeChange) used in RefreshElement.
                    vScrollBar.LargeChange = clientheight;
                    if (ColumnMaxCount > 0 && itemsHeight > ColumnMaxCount) {
                        // One small step equals the average row height, using integer division.
                        // For 10 rows totalling 230 px this is 23.
                        vScrollBar.SmallChange = itemsHeight / ColumnMaxCount;
                    }
                    else {
                        vScrollBar.SmallChange = 1;
                    }
                    // The range covers the full item height. When both bars are shown it is
                    // extended by the horizontal bar's height.
                    vScrollBar.Maximum = itemsHeight;
                    if (hScrollBarVisible) {
                        vScrollBar.Maximum += hScrollBar.Height;
                    }
                    vScrollBar.Visible = true;
                }
            }
            else {                
                vScrollBar.Value = 0;
                vScrollBar.Visible = false;
                // A hidden bar resets the requested position so the content is shown from the top
                // again.
                vScrollPositionNew = 0;
            }
            if (hScrollBarVisible) {
                if (widthChanged || hScrollBarVisible != hScrollBar.Visible || scrollBarReCalc) {
                    // The horizontal bar starts after the row header area, which does not scroll
                    // horizontally.
                    hScrollBar.Left = rowsWidth;
                    hScrollBar.Width = clientwidth;
                    hScrollBar.Minimum = 0;
                    
                    hScrollBar.Maximum = vSplitterCount;
                    if (vScrollBarVisible) {
                        hScrollBar.Maximum += vScrollBar.Width;
                    }
                    //if there are less items then the window size, the scrolling is not enabled and 
                    //the value of Large- small- maximum and minimum should be the same size = 1
                    if (columns.Count > 0 && vSplitterCount > columns.Count) {
                        // One small step equals the average column width, splitters included. For
                        // 5 columns totalling 510 px this is 102.
                        hScrollBar.SmallChange = vSplitterCount / columns.Count;

                    } else {
                        hScrollBar.SmallChange = 1;
                    }
                    hScrollBar.LargeChange = clientwidth;
                    hScrollBar.Visible = true;
                }
            }
            else {
                hScrollBar.Value = 0;
                hScrollBar.Visible = false;
                // A hidden bar resets the requested position so the content is shown from the left
                // again.
                hScrollPositionNew = 0;
            }

            // When columns are docked at the bottom the display area starts at the top, and
            // clientheight already excludes the header.
            Point displayPoint = new Point(this.ClientRectangle.Left, this.ClientRectangle.Top);
            if (columnPosition == DockingPosition.Top) {
                displayPoint.Y += columnsHeight;
            }
            displayPoint.X += rowsWidth;
            displayRectangle = new Rectangle(displayPoint.X, displayPoint.Y, clientwidth, clientheight);
            if ((columns.Count > 0 || rows.Count > 0) && reCalcPos) {
                // VisibleCount is reset here because CalcItemPosition only increments it.
                VisibleCount = 0;
                CalcItemPosition();
            }
        }
        /// <summary>
        /// Overwritten method to recive Events to manage Scroll bars and visibility.
        /// </summary>
        /// <param name="notifyUpdateBase"><seealso cref="UserControlElementTable"/></param>
        public override void NotifyUpdate(NotifyUpdateBase notifyUpdateBase) {
            // Added items are reparented to this table before the change is queued.
            if(notifyUpdateBase is NotifyUpdateAdd) {
                ((NotifyUpdateAdd)notifyUpdateBase).ItemData.Parent = this;
            }
            if(notifyUpdateBase is NotifyUpdateAdd
                || notifyUpdateBase is NotifyUpdateRemove
                || notifyUpdateBase is NotifyUpdateRemoveList
                || notifyUpdateBase is NotifyUpdateMakeVisible
                || notifyUpdateBase is NotifyUpdateResize
                || notifyUpdateBase is NotifyUpdateColumnHeader
                || notifyUpdateBase is NotifyUpdateRowHeader
                || notifyUpdateBase is NotifyUpdateShowText) {
                // Structural and header changes, a request to make an item visible, and a text
                // change all force scroll bars to be recomputed.
                scrollBarReCalc = true;
            }
            if(notifyUpdateBase is NotifyUpdateAdd
                || notifyUpdateBase is NotifyUpdateRemove
                || notifyUpdateBase is NotifyUpdateRemoveList
                || notifyUpdateBase is NotifyUpdateResize
                || notifyUpdateBase is NotifyUpdateMoveNode
                || notifyUpdateBase is NotifyUpdateColumnHeader
                || notifyUpdateBase is NotifyUpdateRowHeader
                || notifyUpdateBase is NotifyUpdateItemOrder
                || notifyUpdateBase is NotifyUpdateItemChanged) {
                // Queued changes make the next RefreshElement recompute positions even when the
                // size and scroll positions are unchanged.
                this.notifyUpdateList.Add(notifyUpdateBase);
                this.Update();
            } else if(notifyUpdateBase is NotifyUpdateMakeVisible) {
                 MakeNodeVisibleScrollToNode(((NotifyUpdateMakeVisible)notifyUpdateBase).ItemData,
                    ((NotifyUpdateMakeVisible)notifyUpdateBase).SetTo);
            }
            // Every notification, queued or not, is also passed on to the base class.
            base.NotifyUpdate(notifyUpdateBase);
        }
        /// <summary>
        /// Initiates a method to make the selected node visible.
        /// </summary>
        /// <param name="itemData"><seealso cref="UserControlElementItemData"/></param>
        /// <param name="moveNode"><seealso cref="MoveItem"/></param>
        private void MakeNodeVisibleScrollToNode(UserControlElementItemData itemData, MoveItem moveNode) {
            if (itemData == null || moveNode == MoveItem.None) {
                return;
            }
            // Item positions follow the applied position vScrollPosition. Top and Bottom put the
            // item at that edge of the display rectangle; Normal scrolls only an item outside it,
            // to the nearer edge. RefreshElement clamps the new position.
            int above = this.displayRectangle.Top - itemData.Location.Y;
            int below = itemData.Location.Y + itemData.Size.Height - this.displayRectangle.Bottom;
            if (moveNode == MoveItem.Top || (moveNode == MoveItem.Normal && above > 0)) {
                vScrollPositionNew = vScrollPosition - above;
            }
            else if (moveNode == MoveItem.Bottom || (moveNode == MoveItem.Normal && below > 0)) {
                vScrollPositionNew = vScrollPosition + below;
            }
            this.Refresh();
        }
        /// <summary>
        /// The refresh method for the event handlers accept and callback 
        /// the UserControlElementBase after all items were updated
        /// </summary>
        /// <param name="updated">Callback to the UserControlElementBase element</param>
        protected override void RefreshElement(ref bool updated) {
            if (notifyUpdateList != null) {
                // Work is only done after a resize, a pending change or a scroll request, so
                // repeated refreshes without changes stay cheap.
                if (size != this.Size || scrollBarReCalc
                    || notifyUpdateList.Count > 0 || vScrollPosition != vScrollPositionNew
                    || hScrollPosition != hScrollPositionNew) {
                    // Clamp the upper bound first, then the lower one, so that a Maximum smaller
                    // than LargeChange still ends at Minimum. With Maximum 500 and LargeChange 200
                    // the highest position is 300. ScrollBar.Value throws for values outside
                    // Minimum..Maximum, so this must run before the assignment.
                    if (vScrollPositionNew > (vScrollBar.Maximum - vScrollBar.LargeChange)) {
                        vScrollPositionNew = (vScrollBar.Maximum - vScrollBar.LargeChange);
                    }
                    if (vScrollPositionNew < vScrollBar.Minimum) {
                        vScrollPositionNew = vScrollBar.Minimum;
                    }
                    vScrollBar.Value = vScrollPositionNew;
                    if (hScrollPositionNew > (hScrollBar.Maximum - hScrollBar.LargeChange)) {
                        hScrollPositionNew = (hScrollBar.Maximum - hScrollBar.LargeChange);
                    }
                    if (hScrollPositionNew < hScrollBar.Minimum) {
                        hScrollPositionNew = hScrollBar.Minimum;
                    }
                    hScrollBar.Value = hScrollPositionNew;
                    // Same snapping as in CalcPosition: the grid offset used to place columns is
                    // the scroll position rounded to a multiple of SmallChange.
                    hScrollPositionGrid = (int)Math.Round((double)hScrollPositionNew / hScrollBar.SmallChange) * hScrollBar.SmallChange;

                    // Compare against the size stored on the previous pass before overwriting it.
                    // CalcPosition reads heightChanged and widthChanged to decide whether scroll
                    // bar visibility and geometry are recomputed.
                    heightChanged = !(this.size.Height == this.Size.Height);
                    widthChanged = !(this.size.Width == this.Size.Width);
                    this.size = this.Size;
                    CalcPosition();
                    // Read the committed positions back from the bars after CalcPosition, because
                    // CalcPosition may have reset a bar's Value to 0.
                    vScrollPosition = vScrollBar.Value;
                    hScrollPosition = hScrollBar.Value;
                    // Clear the queue only after CalcPosition, which treats a non-empty queue as a
                    // reason to recompute scroll bars and item positions.
                    this.notifyUpdateList.Clear();
                    scrollBarReCalc = false;
                    updated = true;
                }
            }
            base.RefreshElement(ref updated);
        }
        /// <summary>
        /// Vertical Scroll bar Scroll event
        /// </summary>
        /// <param name="sender">Object of type <seealso cref="ScrollBar"/></param>
        /// <param name="e">EventHandler of type <seealso cref="ScrollEventArgs"/></param>
        private void vScrollBar_Scroll(object sender, ScrollEventArgs e) {
            // Only the requested position is stored here. RefreshElement sees it differs from
            // vScrollPosition and applies it.
            vScrollPositionNew = e.NewValue; 
            this.Refresh();
        }
        /// <summary>
        /// Horizontal scroll bar Scroll Event
        /// </summary>
        /// <param name="sender">Object of type<seealso cref="ScrollBar"/></param>
        /// <param name="e">EventHandler of type <seealso cref="ScrollEventArgs"/></param>
        private void hScrollBar_Scroll(object sender, ScrollEventArgs e) {
            // Only the requested position is stored here. RefreshElement sees it differs from
            // hScrollPosition and applies it.
            hScrollPositionNew = e.NewValue;
            this.Refresh();
        }
        /// <summary>
        /// Enabled eventhandler for the colors settings described in UTILUI, Colors
        /// </summary>
        /// <param name="sender">source object for this Event</param>
        /// <param name="e">Event Arguments</param>
        private void UserControlElementTable_EnabledChanged(object sender, EventArgs e) {
            // Mirrors EnabledTable so both ways of disabling the table show the inactive
            // background.
            if (this.Enabled) {
                this.BackColor = utilUI.Colors.ActiveManagerBackground;
            }
            else {
                this.BackColor = utilUI.Colors.InActiveManagerBackground;
            }
        }
        /// <summary>
        /// Mouse Wheel event handler
        /// </summary>
        /// <param name="e">Event Arguments of type <seealso cref="MouseEventArgs"/>></param>
        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);
            ScrollToByMouseWheel(e);
        }
        /// <summary>
        /// The default scroll behavior scrolls the the specified vScrollBar.SmallChange * Lines
        /// </summary>
        /// <param name="e"><seealso cref="MouseEventArgs"/></param>
        public void ScrollToByMouseWheel(MouseEventArgs e) {
            if (e.Delta != 0) {
                // Only the sign of the wheel delta is used, so every notch scrolls a full step
                // whatever its size. With SmallChange 23 and 3 wheel lines, one notch forward
                // lowers the position by 69. The result is not range-checked here; RefreshElement
                // clamps it before it reaches the scroll bar.
                vScrollPositionNew -= ((this.vScrollBar.SmallChange) * SystemInformation.MouseWheelScrollLines * Math.Sign(e.Delta));
                this.Refresh();
            }
        }
        /// <summary>
        /// The MouseClick of every Table opens the Table specific 
        /// Context Menu Strip with the right mouse button
        /// </summary>
        /// <param name="sender">Object of Type UserControlElementTable</param>
        /// <param name="e"><seealso cref="MouseEventArgs"/> that contain the contents of the event</param>
        private void UserControlElementTable_MouseClick(object sender, MouseEventArgs e) {
            // Only the right mouse button opens the table menu.
            if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                ShowContextMenu(e);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserControlElementTable));
            this.imageListExtendState = new System.Windows.Forms.ImageList(this.components);
            this.vScrollBar = new System.Windows.Forms.VScrollBar();
            this.hScrollBar = new System.Windows.Forms.HScrollBar();
            this.SuspendLayout();
            // 
            // imageListExtendState
            // 
            this.imageListExtendState.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListExtendState.ImageStream")));
            this.imageListExtendState.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListExtendState.Images.SetKeyName(0, "section_closed.bmp");
            this.imageListExtendState.Images.SetKeyName(1, "section_opened.bmp");
            // 
            // vScrollBar
            // 
            this.vScrollBar.Location = new System.Drawing.Point(356, 26);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(21, 301);
            this.vScrollBar.SmallChange = 10;
            this.vScrollBar.TabIndex = 3;
            this.vScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar_Scroll);
            // 
            // hScrollBar
            // 
            this.hScrollBar.Location = new System.Drawing.Point(0, 306);
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new System.Drawing.Size(343, 21);
            this.hScrollBar.SmallChange = 10;
            this.hScrollBar.TabIndex = 4;
            this.hScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar_Scroll);
            // 
            // UserControlElementTable
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.hScrollBar);
            this.Controls.Add(this.vScrollBar);
            this.Name = "UserControlElementTable";
            this.Size = new System.Drawing.Size(377, 327);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.UserControlElementTable_MouseClick);
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Select the Place for Columns in the Element Table
        /// </summary>
        public enum DockingPosition {
            Top = 0,
            Bottom = 1
        };
    }
}
