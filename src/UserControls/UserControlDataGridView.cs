/*
 * Shows a DataTable in a grid with an optional translated title and Save and Delete buttons, and
 * leaves loading and storing to subclasses through Fill, Delete and Update. Grid columns are made
 * only from the table's columns by AddAllColumns or InsertColumn, each with a translated header
 * and its type taken from the table. Typed cell values are checked when a cell is validated. Save
 * ends pending edits and passes the added and modified rows to Update, and Delete lets the
 * subclass send deletions. In both cases the sent rows are accepted only when the subclass reports
 * success.
 */
using System;
using System.Windows.Forms;
using System.Data;

using CutilDotNet.Translation;

using utilUI;

using utilUIDotNet.Controls;
using utilUIDotNet.Util;

namespace utilUIDotNet.UserControls
{
    public abstract class UserControlDataGridView
           : UserControlBase
    {
        /// <summary>
        /// Optional lookup table: a row whose CELL_TITLE matches a title supplies an MSG value to
        /// translate. When it is null, titles stay as given.
        /// </summary>
        protected DataTable dataTranslationTable;
        /// <summary>
        /// Created in the constructor and disposed with the control. Subclasses fill it, and the
        /// grid binds to it by column name.
        /// </summary>
        protected DataTable dataTable;

        private System.ComponentModel.IContainer components = null;
        private Panel panelButtons;
        private Button buttonUpdate;
        private Button buttonDelete;
        private Panel panelTitle;
        private ControlLabel controlLabelTitle;
        private Panel panelMain;
        private DataGridView dataGridView;

        /// <summary>
        /// Expected to load dataTable and bind the grid to it.
        /// </summary>
        public abstract void Fill();

        /// <summary>
        /// Delete and Update return true only when changes were sent, and only then are the sent
        /// rows accepted.
        /// </summary>
        protected abstract bool Delete();
        protected abstract bool Update( DataTable changes );

        #region properties

        public DataGridView GridView { get { return dataGridView; } }
        public DataGridViewColumnCollection Columns { get { return dataGridView.Columns; } }
        public DataGridViewRowCollection Rows { get { return dataGridView.Rows; } }
        public DataTable TranslationTable
        {
            get { return dataTranslationTable; }
            set { dataTranslationTable = value; }
        }
        public bool ButtonsVisible { get { return panelButtons.Visible; } set { panelButtons.Visible = value; } }
        /// <summary>
        /// This only enables or disables the Delete button. The grid's own row deletion is switched
        /// off in the constructor.
        /// </summary>
        public bool AllowUserToDeleteRows { get { return buttonDelete.Enabled; } set { buttonDelete.Enabled = value; } }
        public bool AllowUserToChangeRows { get { return buttonUpdate.Enabled; } set { buttonUpdate.Enabled = value; } }
        public bool AllowUserToAddRows { get { return dataGridView.AllowUserToAddRows; } set { dataGridView.AllowUserToAddRows = value; } }

        public bool ShowTitle { get { return panelTitle.Visible; } set { panelTitle.Visible = value; } }

        public string TitleText
        {
            get { return controlLabelTitle.Text; }
            // The stored text is the translated one, so reading it and setting it again looks up
            // the translated text.
            set { controlLabelTitle.Text = TranslateCellTitle( value ); }
        }

        #endregion
        #region contructor, destructor, Dispose

        public UserControlDataGridView()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            Font = Fonts.DefaultFont;

            // Must run before anything below, which uses the grid it creates.
            InitializeComponent();

            this.Disposed += new EventHandler(UserControlDataGridView_Disposed);

            // No automatic columns, so after a new binding the grid shows only the columns added
            // through AddAllColumns or InsertColumn.
            dataGridView.AutoGenerateColumns = false;
            dataGridView.AllowUserToDeleteRows = false;
            dataGridView.DataSource = null;
            dataTranslationTable = null;

            dataTable = new DataTable();
        }
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Frees the grid's columns and the table when the control is disposed.
        /// </summary>
        void UserControlDataGridView_Disposed( object sender, EventArgs e )
        {
            // manually freeing the DataGridViewColumns 
            foreach( var column in dataGridView.Columns )
            {
                ( (DataGridViewColumn)column ).Dispose();
            }

            dataTable.Dispose();
        }

        #endregion

        public DataGridViewCell Cell( int columnIndex, int rowIndex )
        {
            return dataGridView[columnIndex, rowIndex];
        }

        #region add, insert, remove columns

        /// <summary>
        /// Appends one column per table column, in table order, and nothing checks whether a column
        /// is already present. All widths are then reset.
        /// </summary>
        public void AddAllColumns()
        {
            foreach( DataColumn dataColumn in dataTable.Columns )
            {
                DataGridViewColumn column = null;
                if( CreateDataGridViewColumn( dataColumn, out column ) )
                {
                    dataGridView.Columns.Add( column );
                }
            }

            UpdateDataGridViewColumnWidth();
        }
        public void AddColumn( int tableIndex )
        {
            InsertColumn( dataGridView.Columns.Count, tableIndex );
        }
        public void InsertColumn( int index, int tableIndex )
        {
            // An index equal to Count appends. An index or tableIndex outside the range is ignored
            // without error.
            if( index < 0 || index > dataGridView.Columns.Count ) return;

            if( tableIndex >= 0 && tableIndex < dataTable.Columns.Count )
            {
                DataGridViewColumn column = null;
                if( CreateDataGridViewColumn( dataTable.Columns[tableIndex], out column ) )
                {
                    dataGridView.Columns.Insert( index, column );
                }

                UpdateDataGridViewColumnWidth();
            }
        }

        private bool CreateDataGridViewColumn( DataColumn tableColumn, out DataGridViewColumn column )
        {
            column = null;

            if( tableColumn != null )
            {
                // Every column is a text box column bound by column name. Its ValueType is the
                // table's data type, and CellValidating later parses typed input by that type.
                column = new DataGridViewTextBoxColumn();

                column.Name = tableColumn.ColumnName;
                column.HeaderText = TranslateCellTitle( tableColumn.ColumnName );
                column.DataPropertyName = tableColumn.ColumnName;
                column.ValueType = tableColumn.DataType;
            }

            // False only when no table column was given.
            return column != null;
        }
        private void UpdateDataGridViewColumnWidth()
        {
            foreach( DataGridViewColumn column in dataGridView.Columns )
            {
                // Every column gets an equal share of the client width minus the row headers and 2
                // pixels. For example, width 400, headers 30 and 3 columns give (400-30-2)/3 =
                // 122. With no columns the loop body never runs, so there is no division by zero.
                column.Width = ( GridView.ClientRectangle.Width - GridView.RowHeadersWidth - 2 ) / GridView.Columns.Count;
            }
        }
        private string TranslateCellTitle( string cellTitle )
        {
            string result = cellTitle;
            if( dataTranslationTable != null )
            {
                // Quotes are doubled so that the title stays inside the quoted literal of the
                // DataTable filter expression.
                string escapedTitle = cellTitle == null ? "" : cellTitle.Replace( "'", "''" );
                string selectString = "CELL_TITLE like '" + escapedTitle + "'";
                var translationRows = dataTranslationTable.Select( selectString );
                // A translation is used only when exactly one row matches. With no match or
                // several matches the title is returned unchanged.
                if( translationRows.Length == 1 )
                {
                    result = TrtMsg.TranslateText( translationRows[0]["MSG"].ToString() );
                }
            }
            return result;
        }

        #endregion

        public void Clear()
        {
            // Pending changes are dropped before the columns they belong to are removed.
            dataTable.RejectChanges();

            // A sort or filter of the old columns would outlive them in the default view.
            dataTable.DefaultView.Sort = "";
            dataTable.DefaultView.RowFilter = "";
            dataTable.Columns.Clear();
            dataTable.Clear();

            // After Clear the grid has no columns and no data source until columns are added and
            // it is bound again.
            dataGridView.Columns.Clear();
            dataGridView.DataSource = null;
        }

        #region allowed cell values

        void buttonDelete_Click( object sender, EventArgs e )
        {
            if( Delete() )
            {
                // On failure the pending deletions stay in the table, so a later attempt can send
                // them again. Other pending edits were not sent and stay pending.
                AcceptRows( DataViewRowState.Deleted );
            }
        }
        void buttonUpdate_Click( object sender, EventArgs e )
        {
            // The cell being edited, and the row edit that the type check writes into, end first,
            // so that their values are among the changes.
            dataGridView.EndEdit();
            // Commits the bound row view's edit into its DataRow. Without this, the last edited
            // row would not count as changed and would be left out of GetChanges.
            if( dataGridView.DataSource != null ) BindingContext[dataGridView.DataSource].EndCurrentEdit();
            // GetChanges gives null when nothing was added or modified, and Update then receives
            // null.
            if( Update( dataTable.GetChanges( DataRowState.Added | DataRowState.Modified ) ) )
            {
                AcceptRows( DataViewRowState.Added | DataViewRowState.ModifiedCurrent );
            }
        }
        /// <summary>
        /// Accepts only rows in the given states. Accepted deleted rows leave the table, and added
        /// or modified rows become Unchanged. Rows with other pending changes keep them.
        /// </summary>
        private void AcceptRows( DataViewRowState sent )
        {
            foreach( DataRow row in dataTable.Select( null, null, sent ) )
            {
                row.AcceptChanges();
            }
        }

        /// <summary>
        /// Marks parsing as done only when the value already has the column's type. Otherwise the
        /// grid applies its own conversion.
        /// </summary>
        private void dataGridView_CellParsing( object sender, DataGridViewCellParsingEventArgs e )
        {
            if( e == null || e.DesiredType == null ) return;

            bool parsingApplied = true;


            if( !e.Value.GetType().Equals( e.DesiredType ) )
            {
                parsingApplied = false;
            }

            e.ParsingApplied = parsingApplied;
        }

        private void dataGridView_CellValidating( object sender, DataGridViewCellValidatingEventArgs e )
        {
            // Cells whose stored value is null are not checked.
            if( e == null || dataGridView[e.ColumnIndex, e.RowIndex].Value == null ) return;

            string strValue = "";
            bool parsingApplied = true;
            // The column's type: under Mono a bound cell reports Object instead of its column's type.
            Type desiredType = dataGridView.Columns[e.ColumnIndex].ValueType;

            object newValue = null;

            if( desiredType != null )
            {
                if( e.FormattedValue != null )
                {
                    strValue = e.FormattedValue.ToString();

                    // Empty text is allowed in the grid's new row, so the user can leave it
                    // without entering anything.
                    if( strValue.Length == 0 && dataGridView.NewRowIndex == e.RowIndex )
                    {
                        // letzte Zeile darf leer sein
                        parsingApplied = true;
                    }
                    else if( desiredType == typeof( string ) && !( e.FormattedValue is string ) )
                    {
                        // Each branch runs only when the input is not already of the column type.
                        // For an int column, "42" becomes 42, while "4x" fails TryParse and the
                        // input is rejected below.
                        newValue = strValue;
                        parsingApplied = true;
                    }
                    else if( desiredType == typeof( int ) && !( e.FormattedValue is int ) )
                    {
                        Int32 intValue = 0;
                        parsingApplied = Int32.TryParse( strValue, out intValue );
                        newValue = intValue;
                    }
                    else if( desiredType == typeof( long ) && !( e.FormattedValue is long ) )
                    {
                        Int64 intValue = 0;
                        parsingApplied = Int64.TryParse( strValue, out intValue );
                        newValue = intValue;
                    }
                    else if( desiredType == typeof( double ) && !( e.FormattedValue is double ) )
                    {
                        Double doubleValue = 0;
                        parsingApplied = Double.TryParse( strValue, out doubleValue );
                        newValue = doubleValue;
                    }
                    else if( desiredType == typeof( float ) && !( e.FormattedValue is float ) )
                    {
                        float floatValue = 0;
                        parsingApplied = CutilDotNet.Helper.StringHelper.StringToFloat( strValue, out floatValue );
                        newValue = floatValue;
                    }
                    else if( desiredType == typeof( DateTime ) && !( e.FormattedValue is DateTime ) )
                    {
                        DateTime dateTimeValue;
                        parsingApplied = CutilDotNet.Helper.StringHelper.StringToDateTime( strValue, out dateTimeValue );
                        newValue = dateTimeValue;
                    }
                }
                else
                {
                    // Without formatted input there is nothing to check, so the value is rejected.
                    parsingApplied = false;
                }
            }

            if( !parsingApplied )
            {
                MessageControl.ShowWarning( TrtMsg.Get( TrtMsg.Group.Dialog, 328, "Falsche Eingabe!" ), "" );
                // Cancelling keeps the focus in the cell until a valid value is entered.
                e.Cancel = true;
                return;
            }

            if( newValue != null )
            {
                // Writes the parsed, typed value into the cell. Types without a branch, and
                // accepted empty new-row input, leave newValue null, so the cell is left to the
                // grid.
                dataGridView[e.ColumnIndex, e.RowIndex].Value = newValue;
            }
        }
        #endregion

        #region designer

        /// <summary>
        /// The fill panel is added first, so it takes the space that the top title panel and the
        /// bottom button panel leave.
        /// </summary>
        private void InitializeComponent()
        {
            panelButtons = new Panel();
            buttonUpdate = new Button();
            buttonDelete = new Button();
            panelTitle = new Panel();
            controlLabelTitle = new ControlLabel();
            panelMain = new Panel();
            dataGridView = new DataGridView();
            panelButtons.SuspendLayout();
            panelTitle.SuspendLayout();
            panelMain.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)dataGridView ).BeginInit();
            this.SuspendLayout();
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add( buttonUpdate );
            panelButtons.Controls.Add( buttonDelete );
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Location = new System.Drawing.Point( 0, 289 );
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new System.Drawing.Size( 309, 30 );
            panelButtons.TabIndex = 1;
            // 
            // buttonUpdate
            // 
            buttonUpdate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonUpdate.Location = new System.Drawing.Point( 226, 3 );
            buttonUpdate.Name = "buttonUpdate";
            buttonUpdate.Size = new System.Drawing.Size( 75, 23 );
            buttonUpdate.TabIndex = 1;
            buttonUpdate.Text = "CAD#2012#Speichern";
            buttonUpdate.UseVisualStyleBackColor = true;
            buttonUpdate.Click += new EventHandler( buttonUpdate_Click );
            // 
            // buttonDelete
            // 
            buttonDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonDelete.Location = new System.Drawing.Point( 145, 3 );
            buttonDelete.Name = "buttonDelete";
            buttonDelete.Size = new System.Drawing.Size( 75, 23 );
            buttonDelete.TabIndex = 0;
            buttonDelete.Text = "CAD#2176#Löschen";
            buttonDelete.UseVisualStyleBackColor = true;
            buttonDelete.Click += new EventHandler( buttonDelete_Click );
            // 
            // panelTitle
            // 
            panelTitle.Controls.Add( controlLabelTitle );
            panelTitle.Dock = DockStyle.Top;
            panelTitle.Location = new System.Drawing.Point( 0, 0 );
            panelTitle.Name = "panelTitle";
            panelTitle.Size = new System.Drawing.Size( 309, 22 );
            panelTitle.TabIndex = 2;
            panelTitle.Visible = false;
            // 
            // controlLabelTitle
            // 
            controlLabelTitle.AutoSize = true;
            controlLabelTitle.Font = new System.Drawing.Font( "Arial", 8F );
            controlLabelTitle.Location = new System.Drawing.Point( 8, 4 );
            controlLabelTitle.Name = "controlLabelTitle";
            controlLabelTitle.Size = new System.Drawing.Size( 72, 14 );
            controlLabelTitle.Style = ControlLabelStyle.Standard;
            controlLabelTitle.TabIndex = 1;
            controlLabelTitle.Text = "controlLabel1";
            controlLabelTitle.TooltipText = "";
            controlLabelTitle.WordWrap = false;
            // 
            // panelMain
            // 
            panelMain.Controls.Add( dataGridView );
            panelMain.Dock = DockStyle.Fill;
            panelMain.Location = new System.Drawing.Point( 0, 22 );
            panelMain.Name = "panelMain";
            panelMain.Size = new System.Drawing.Size( 309, 267 );
            panelMain.TabIndex = 3;
            // 
            // dataGridView
            // 
            dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView.Location = new System.Drawing.Point( 8, 8 );
            dataGridView.Margin = new Padding( 8 );
            dataGridView.Name = "dataGridView";
            dataGridView.RowHeadersWidth = 30;
            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView.Size = new System.Drawing.Size( 293, 251 );
            dataGridView.TabIndex = 1;
            dataGridView.CellParsing += new DataGridViewCellParsingEventHandler( dataGridView_CellParsing );
            dataGridView.CellValidating += new DataGridViewCellValidatingEventHandler( dataGridView_CellValidating );
            // 
            // UserControlDataGridView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 14F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add( panelMain );
            this.Controls.Add( panelTitle );
            this.Controls.Add( panelButtons );
            this.MinimumSize = new System.Drawing.Size( 180, 100 );
            this.Name = "UserControlDataGridView";
            this.Size = new System.Drawing.Size( 309, 319 );
            panelButtons.ResumeLayout( false );
            panelTitle.ResumeLayout( false );
            panelTitle.PerformLayout();
            panelMain.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)dataGridView ).EndInit();
            this.ResumeLayout( false );
        }

        #endregion
    }
}
