/*
 * Connects the data grid control to an ODBC data adapter. Fill clears the control, fills its table
 * from the adapter and binds the grid, so the adapter needs a select command first. Delete marks
 * the selected rows as deleted, and Update sends the changed rows through the adapter, using the
 * commands that the command builder derives.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using System.Data.Odbc;

namespace utilUIDotNet.UserControls
{
    public class UserControlOdbcDataGridView : UserControlDataGridView
    {
        protected OdbcDataAdapter dataAdapter;

        public OdbcDataAdapter DataAdapter { get { return dataAdapter; } }
        public UserControlOdbcDataGridView()
            :base() 
        {
            this.Disposed += new EventHandler(UserControlOdbcDataGridView_Disposed);

            dataAdapter = new OdbcDataAdapter();
            // The builder attaches to the adapter and derives the insert, update and delete
            // commands from its select command.
            commandBuilder = new OdbcCommandBuilder( dataAdapter );
        }

        /// <summary>
        /// The grid has no columns after Clear, so callers add them again after this.
        /// </summary>
        public override void Fill()
        {
            if( DataAdapter != null )
            {
                Clear();

                DataAdapter.Fill( dataTable );

                GridView.DataSource = dataTable;
            }
        }

        #region Delete
        protected override bool Delete()
        {
            // The rows behind the selected grid rows, taken before any is deleted: the grid's order
            // is the sorted or filtered view's, and deleting shifts the rows after it. The empty new
            // row has none.
            foreach( DataRow row in GridView.SelectedRows.Cast<DataGridViewRow>().Select( r => r.DataBoundItem ).OfType<DataRowView>().Select( v => v.Row ).ToList() )
            {
                row.Delete();
            }

            // Only deletions are sent here. Other pending edits stay in the table.
            return Update( dataTable.GetChanges( System.Data.DataRowState.Deleted | System.Data.DataRowState.Detached ) );
        }
        protected override bool Update( DataTable changes )
        {
            if( changes != null && DataAdapter != null )
            {
                // An error from the adapter is not caught here.
                DataAdapter.Update( changes );

                return true;
            }

            return false;
        }

        #endregion

        private OdbcCommandBuilder commandBuilder;

        /// <summary>
        /// Frees the adapter when the control is disposed.
        /// </summary>
        void UserControlOdbcDataGridView_Disposed( object sender, EventArgs e )
        {
            dataAdapter.Dispose();
        }
    }
}
