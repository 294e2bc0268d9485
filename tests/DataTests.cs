using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CutilDotNet.Util;
using utilUIDotNet.Controls;
using utilUIDotNet.Controls.Basic;
using utilUIDotNet.Forms;
using utilUIDotNet.UserControls;
using Xunit;

namespace utilUIDotNet.Tests
{
    public class DataTests
    {
        /// <summary>The test database: a setting that points at this machine's server.</summary>
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("UTILUI_ODBC")
            ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=54329;Database=postgres;Uid=postgres;";

        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static void Click(ControlFlatButton button)
        {
            Cursor.Position = button.PointToScreen(new Point(button.Width / 2, button.Height / 2));
            Ui.Raise(button, "OnMouseDown", Ui.LeftButton());
            Ui.Raise(button, "OnMouseUp", Ui.LeftButton());
        }

        private static FormBase Host(Control control, List<DotNetCallbackArgs> sent)
        {
            FormBase form = new FormBase { HideOnClose = false, Size = new Size(700, 400) };
            form.CallbackEvent += (sender, args) => sent.Add(args);
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Ui.Pump();
            return form;
        }

        private static OdbcConnection OpenTable(string table, params string[] names)
        {
            if (names.Length == 0)
                names = new[] { "first", "second" };
            OdbcConnection connection = new OdbcConnection(ConnectionString);
            connection.Open();
            using (OdbcCommand command = new OdbcCommand(
                "drop table if exists " + table + "; create table " + table + " (id serial primary key, name text, amount integer);" +
                "insert into " + table + " (name, amount) values " + string.Join(", ", names.Select((name, i) => "('" + name + "', " + (i + 1) + ")")) + ";", connection))
                command.ExecuteNonQuery();
            return connection;
        }

        private static UserControlOdbcDataGridView Grid(OdbcConnection connection, string table)
        {
            var grid = new UserControlOdbcDataGridView();
            grid.DataAdapter.SelectCommand = new OdbcCommand("select id, name, amount from " + table + " order by id", connection);
            grid.Fill();
            grid.AddAllColumns();
            return grid;
        }

        /// <summary>Mono's grid does not raise CellValidating for typed text: the tests raise it with
        /// these arguments, as the grid does when the edit of a cell (row 0, column 2) ends.</summary>
        private static DataGridViewCellValidatingEventArgs Typed(string text)
        {
            return (DataGridViewCellValidatingEventArgs)Activator.CreateInstance(typeof(DataGridViewCellValidatingEventArgs),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { 2, 0, text }, null);
        }

        private static void SelectNames(UserControlOdbcDataGridView grid, params string[] names)
        {
            grid.GridView.ClearSelection();
            foreach (DataGridViewRow row in grid.GridView.Rows)
                row.Selected = names.Contains(row.Cells[1].Value as string);
        }

        private static List<string> Names(OdbcConnection connection, string table)
        {
            var names = new List<string>();
            using (OdbcCommand command = new OdbcCommand("select name from " + table + " order by id", connection))
            using (OdbcDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    names.Add(reader.GetString(0));
            return names;
        }

        [Fact]
        public void OdbcGridLoadsShowsAndStoresRows()
        {
            using (OdbcConnection connection = OpenTable("utilui_grid"))
            using (UserControlOdbcDataGridView grid = new UserControlOdbcDataGridView())
            using (FormBase form = Host(grid, new List<DotNetCallbackArgs>()))
            {
                grid.DataAdapter.SelectCommand = new OdbcCommand("select id, name, amount from utilui_grid order by id", connection);
                var titles = new DataTable();
                titles.Columns.Add("CELL_TITLE");
                titles.Columns.Add("MSG");
                titles.Rows.Add("name", "Name");
                titles.Rows.Add("amount", "Amount");
                titles.Rows.Add("amount", "Quantity");
                grid.TranslationTable = titles;

                grid.Fill();
                grid.AddColumn(1);
                grid.InsertColumn(0, 2);
                grid.InsertColumn(9, 0);
                grid.AddColumn(9);
                Assert.Equal(new[] { "amount", "Name" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText).ToArray());
                Assert.Equal(2, grid.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
                Assert.Equal("first", grid.Cell(1, 0).Value);

                DataTable table = (DataTable)grid.GridView.DataSource;
                table.Rows[0]["name"] = "changed";
                table.Rows.Add(null, "added", 3);
                Find<Button>(grid, "buttonUpdate").PerformClick();
                Assert.Equal(new[] { "changed", "second", "added" }, Names(connection, "utilui_grid"));

                grid.Fill();
                grid.AddAllColumns();
                Assert.Equal(3, grid.Columns.Count);
                grid.GridView.ClearSelection();
                grid.GridView.Rows[1].Selected = true;
                Find<Button>(grid, "buttonDelete").PerformClick();
                Assert.Equal(new[] { "changed", "added" }, Names(connection, "utilui_grid"));
                form.Close();
            }
        }

        [Fact]
        public void OdbcGridRefusesAValueOfTheWrongTypeWithAWarning()
        {
            using (OdbcConnection connection = OpenTable("utilui_types"))
            using (UserControlOdbcDataGridView grid = Grid(connection, "utilui_types"))
            using (FormBase form = Host(grid, new List<DotNetCallbackArgs>()))
            {
                DataGridView view = grid.GridView;
                var answer = Ui.AnswerMessageBox(DialogResult.OK);
                var refused = Typed("not a number");
                Ui.Raise(view, "OnCellValidating", refused);
                Assert.True(answer.Shown);
                Assert.True(refused.Cancel);

                var accepted = Typed("42");
                Ui.Raise(view, "OnCellValidating", accepted);
                Assert.False(accepted.Cancel);
                Assert.Equal(42, view[2, 0].Value);
                form.Close();
            }
        }

        [Fact]
        public void OdbcGridDeletesTheSelectedRowsOfASortedOrFilteredGrid()
        {
            using (OdbcConnection connection = OpenTable("utilui_delete", "bolt M8", "washer", "nut M8", "bracket", "screw"))
            using (UserControlOdbcDataGridView grid = Grid(connection, "utilui_delete"))
            using (FormBase form = Host(grid, new List<DotNetCallbackArgs>()))
            {
                grid.GridView.Sort(grid.Columns["name"], System.ComponentModel.ListSortDirection.Ascending);
                SelectNames(grid, "bracket", "nut M8");
                Find<Button>(grid, "buttonDelete").PerformClick();
                Assert.Equal(new[] { "bolt M8", "washer", "screw" }, Names(connection, "utilui_delete"));

                ((DataTable)grid.GridView.DataSource).DefaultView.RowFilter = "name = 'washer'";
                SelectNames(grid, "washer");
                Find<Button>(grid, "buttonDelete").PerformClick();
                Assert.Equal(new[] { "bolt M8", "screw" }, Names(connection, "utilui_delete"));
                form.Close();
            }
        }

        [Fact]
        public void OdbcGridSavesAnEditLeftPendingByADeleteAndByTheTypeCheck()
        {
            using (OdbcConnection connection = OpenTable("utilui_pending", "first", "second", "third"))
            using (UserControlOdbcDataGridView grid = Grid(connection, "utilui_pending"))
            using (FormBase form = Host(grid, new List<DotNetCallbackArgs>()))
            {
                grid.Cell(1, 1).Value = "edited";
                SelectNames(grid, "third");
                Find<Button>(grid, "buttonDelete").PerformClick();
                Ui.Raise(grid.GridView, "OnCellValidating", Typed("42"));
                Find<Button>(grid, "buttonUpdate").PerformClick();
                Assert.Equal(new[] { "first", "edited" }, Names(connection, "utilui_pending"));
                using (var amount = new OdbcCommand("select amount from utilui_pending where name = 'first'", connection))
                    Assert.Equal(42, amount.ExecuteScalar());
                form.Close();
            }
        }

        [Fact]
        public void OdbcGridFillsAgainAfterSorting()
        {
            using (OdbcConnection connection = OpenTable("utilui_resort"))
            using (UserControlOdbcDataGridView grid = Grid(connection, "utilui_resort"))
            using (FormBase form = Host(grid, new List<DotNetCallbackArgs>()))
            {
                grid.GridView.Sort(grid.Columns["name"], System.ComponentModel.ListSortDirection.Descending);
                grid.Fill();
                grid.AddAllColumns();
                Assert.Equal(2, grid.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
                form.Close();
            }
        }

        [Fact]
        public void GridUpdateWithNoChangesStoresNothing()
        {
            using (OdbcConnection connection = OpenTable("utilui_nochange"))
            using (UserControlOdbcDataGridView grid = new UserControlOdbcDataGridView())
            {
                grid.DataAdapter.SelectCommand = new OdbcCommand("select id, name, amount from utilui_nochange order by id", connection);
                grid.Fill();
                Find<Button>(grid, "buttonUpdate").PerformClick();
                Assert.Equal(new[] { "first", "second" }, Names(connection, "utilui_nochange"));

                grid.AllowUserToChangeRows = false;
                grid.AllowUserToDeleteRows = false;
                grid.AllowUserToAddRows = false;
                Assert.False(Find<Button>(grid, "buttonUpdate").Enabled);
                Assert.False(Find<Button>(grid, "buttonDelete").Enabled);
                Assert.False(grid.GridView.AllowUserToAddRows);
                grid.ButtonsVisible = false;
                grid.ShowTitle = true;
                grid.TitleText = "Rows";
                Assert.Equal("Rows", grid.TitleText);
            }
        }

        [Fact]
        public void FilterSendsEveryTextChangeAndTheResetSendsTheEmptyFilter()
        {
            var sent = new List<DotNetCallbackArgs>();
            using (UserControlDataFilter filter = new UserControlDataFilter())
            using (FormBase form = Host(filter, sent))
            {
                ControlTextBox text = Find<ControlTextBox>(filter, "controlTextBoxFilter");
                text.Text = "ab";
                Assert.Equal("ab", filter.FilterExpr);
                Assert.Equal("ab", ((UserControlDataFilter.DataFilterEventArgs)sent.Last()).FilterExpr);

                Click(Find<ControlFlatButton>(filter, "controlFlatButtonDelete"));
                Assert.Equal("", text.Text);
                Assert.Equal("", ((UserControlDataFilter.DataFilterEventArgs)sent.Last()).FilterExpr);

                filter.FilterExpr = "x > 1";
                filter.UpdateFilter();
                Assert.Equal("x > 1", ((UserControlDataFilter.DataFilterEventArgs)sent.Last()).FilterExpr);
                form.Close();
            }
        }

        [Fact]
        public void StorageSendsItsActionsWithIndexAndName()
        {
            var sent = new List<DotNetCallbackArgs>();
            using (UserControlDataStorage storage = new UserControlDataStorage { ConfirmDelete = false, IsExportAvailable = true })
            using (FormBase form = Host(storage, sent))
            {
                storage.AddItem("alpha");
                storage.AddItem("beta");
                storage.AddItem("beta");
                Assert.Equal(2, storage.ItemCount);
                ControlComboBox names = Find<ControlComboBox>(storage, "controlComboBoxName");
                Func<UserControlDataStorage.DataStorageEventArgs> last = () => (UserControlDataStorage.DataStorageEventArgs)sent.Last();

                names.SelectedIndex = 1;
                Assert.Equal(UserControlDataStorage.EventType.Load, last().Type);
                Assert.Equal(1, last().Index);
                Assert.Equal("beta", last().Name);

                int count = sent.Count;
                storage.SelectedText = "alpha";
                Assert.Equal(count, sent.Count);

                Click(Find<ControlFlatButton>(storage, "controlFlatButtonDelete"));
                Assert.Equal(UserControlDataStorage.EventType.Delete, last().Type);
                Click(Find<ControlFlatButton>(storage, "controlFlatButtonImport"));
                Assert.Equal(UserControlDataStorage.EventType.Import, last().Type);
                Click(Find<ControlFlatButton>(storage, "controlFlatButtonExport"));
                Assert.Equal(UserControlDataStorage.EventType.Export, last().Type);

                storage.SelectedText = "gamma";
                Assert.False(Find<ControlFlatButton>(storage, "controlFlatButtonDelete").Enabled);
                Click(Find<ControlFlatButton>(storage, "controlFlatButtonSave"));
                Assert.Equal(UserControlDataStorage.EventType.Save, last().Type);
                Assert.Equal(-1, last().Index);
                Assert.Equal("gamma", last().Name);

                names.Text = storage.EmptyText;
                Assert.False(Find<ControlFlatButton>(storage, "controlFlatButtonSave").Enabled);

                names.SelectedIndex = 1;
                count = sent.Count;
                storage.RemoveItem("beta");
                storage.ClearItems();
                Assert.Equal(count, sent.Count);
                Assert.False(Find<ControlFlatButton>(storage, "controlFlatButtonDelete").Enabled);
                form.Close();
            }
        }

        [Fact]
        public void StorageAsksBeforeDeletingAndExportShowsOnlyWhenAvailable()
        {
            var sent = new List<DotNetCallbackArgs>();
            using (UserControlDataStorage storage = new UserControlDataStorage())
            using (FormBase form = Host(storage, sent))
            {
                Assert.False(Find<ControlPanel>(storage, "controlPanelExport").Visible);
                storage.AddItem("alpha");
                storage.SelectedText = "alpha";

                var answer = Ui.AnswerMessageBox(DialogResult.No);
                Click(Find<ControlFlatButton>(storage, "controlFlatButtonDelete"));
                Assert.True(answer.Shown);
                Assert.Empty(sent);

                answer = Ui.AnswerMessageBox(DialogResult.Yes);
                Click(Find<ControlFlatButton>(storage, "controlFlatButtonDelete"));
                Assert.True(answer.Shown);
                Assert.Equal(UserControlDataStorage.EventType.Delete, ((UserControlDataStorage.DataStorageEventArgs)sent.Single()).Type);

                storage.IsExportAvailable = true;
                Assert.True(Find<ControlPanel>(storage, "controlPanelExport").Visible);
                form.Close();
            }
        }
    }
}
