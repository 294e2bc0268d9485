/*
 * Wraps a single-column details ListView that shows a list of values bound to a FieldBase. Bind
 * picks one of two sources, a FieldBase list or a FieldKeyItem list. LoadData fills the rows,
 * selects the row whose value matches the bound field and stores the row's field in Tag. Selection
 * changes write back into the bound field unless a load is running. Label edits go through
 * AfterLabelEdit and set a flag that makes the next OnIdle reload the rows from the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CutilDotNet.Util;

namespace utilUIDotNet.UserControls.Basic;

using utilUI;

[ToolboxItem(true)]
public class UserControlListBox : UserControlBase
{
    /// <summary>
    /// The handler returns true to accept newText and false to cancel the edit; fieldBase is null
    /// for rows without a Tag, such as those added by AddNewItem.
    /// </summary>
    public delegate bool AfterLabelEditEventHandler(
        FieldBase fieldBase,
        string newText
    );

    private IContainer? components;
    private FieldBase? fieldBase;
    private List<FieldBase>? fieldBaseList;
    private List<FieldKeyItem>? fieldKeyItemList;
    private ListView listView1;

    private ColumnHeader columnHeader1;

    /// <summary>
    /// Set during Bind and LoadData so the selection events raised by setting Selected don't write
    /// back into the bound field.
    /// </summary>
    private bool binding;

    /// <summary>
    /// Set after a label edit; OnIdle then rewrites every row from the bound list, so the displayed
    /// text matches the source again.
    /// </summary>
    private bool loadData;

    public UserControlListBox()
    {
        Font = Fonts.DefaultFont;

        InitializeComponent();
        // The ColumnHeader setter writes Columns[0]: the designer's columnHeader1, with its width.
        listView1.Columns.Add(this.columnHeader1);

        ColumnHeader = "";
    }

    public ListView ListView
    {
        get { return listView1; }
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Bindable(false)]
    public override string Text
    {
        get { return listView1.Text; }
    }

    /// <summary>
    /// Switches to details view with a non-clickable header and writes into column 0; null or empty
    /// gives an empty header.
    /// </summary>
    public string ColumnHeader
    {
        set
        {
            listView1.View = View.Details;
            listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;

            if (string.IsNullOrEmpty(value))
                listView1.Columns[0].Text = "";
            else
                listView1.Columns[0].Text = value;
        }
    }

    /// <summary>
    /// FieldBase-list binding; label editing is enabled after loading. The key-item binding instead
    /// has LoadData turn it off.
    /// </summary>
    public void Bind(
        FieldBase fieldBase,
        List<FieldBase> fieldBaseList)
    {
        binding = true;

        this.fieldBase = fieldBase;
        this.fieldBaseList = fieldBaseList;
        listView1.MultiSelect = false;
        fieldKeyItemList = null;

        LoadData();
        listView1.LabelEdit = true;

        binding = false;
    }

    public void Bind(
        FieldBase fieldBase,
        List<FieldKeyItem> fieldKeyItemList)
    {
        binding = true;

        listView1.Enabled = true;

        this.fieldBase = fieldBase;
        fieldBaseList = null;
        listView1.MultiSelect = false;
        this.fieldKeyItemList = fieldKeyItemList;

        LoadData();
        binding = false;
    }

    /// <summary>
    /// Grows with blank rows or trims from the end, so existing items are reused rather than
    /// rebuilt.
    /// </summary>
    private void SetItemCount(int count)
    {
        while (listView1.Items.Count < count)
        {
            listView1.Items.Add("");
        }

        while (listView1.Items.Count > count)
        {
            listView1.Items.RemoveAt(listView1.Items.Count - 1);
        }
    }

    public void LoadData()
    {
        binding = true;

        if (fieldBase != null)
        {
            if (fieldBaseList != null)
            {
                SetItemCount(fieldBaseList.Count);

                for (var i = 0; i < fieldBaseList.Count; i++)
                {
                    listView1.Items[i].Text = fieldBaseList[i].DisplayValue;
                    listView1.Items[i].Selected
                        = fieldBase.DisplayValue == fieldBaseList[i].DisplayValue;
                    listView1.Items[i].Tag = fieldBaseList[i];
                }
            }
            else if (fieldKeyItemList != null)
            {
                SetItemCount(fieldKeyItemList.Count);

                for (var i = 0; i < fieldKeyItemList.Count; i++)
                {
                    listView1.Items[i].Text = fieldKeyItemList[i].FieldBase.DisplayValue;
                    listView1.Items[i].Selected
                        = fieldKeyItemList[i].KeyField.DisplayValue
                        == fieldBase.DisplayValue;
                    // Tag holds the key field, not the displayed one, so SelectedField returns the
                    // key for key-item lists.
                    listView1.Items[i].Tag = fieldKeyItemList[i].KeyField;
                }
                listView1.LabelEdit = false;
            }
            else
            {
                InternalTrace.Error("no list set");
            }

            listView1.Refresh();
        }

        binding = false;
    }

    public bool ReadOnly
    {
        get { return !listView1.Enabled; }
        set { listView1.Enabled = !value; }
    }

    public void Disable()
    {
        Enabled = false;
    }

    public FieldBase? SelectedField
    {
        get
        {
            // Null unless exactly one row is selected and it carries a Tag.
            if (listView1.SelectedItems.Count == 1 && listView1.SelectedItems[0].Tag != null)
            {
                return (FieldBase)listView1.SelectedItems[0].Tag;
            }

            return null;
        }
    }

    public event EventHandler? SelectedIndexChanged;

    public void EditItem()
    {
        if (listView1.SelectedItems.Count == 1)
            listView1.SelectedItems[0].BeginEdit();
    }

    public void AddNewItem(string defaultText)
    {
        listView1.Items.Add(defaultText).BeginEdit();
    }

    public void DeleteItem()
    {
        if (listView1.SelectedItems.Count == 1)
            listView1.SelectedItems[0].Remove();
    }

    /// <summary>
    /// For a FieldBase list the selected row's text is copied; for a key list, the key's value at
    /// the selected index is copied, and the field is cleared when nothing is selected. The public
    /// event is raised in every case, during loads too.
    /// </summary>
    private void listView1_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (!binding)
        {
            if (fieldBase != null)
            {
                if (fieldBaseList != null)
                {
                    if (listView1.SelectedItems.Count == 1)
                        fieldBase.DisplayValue = listView1.SelectedItems[0].Text;
                }
                else if (fieldKeyItemList != null)
                {
                    if (listView1.SelectedIndices.Count == 1)
                        fieldBase.DisplayValue
                            = fieldKeyItemList[listView1.SelectedIndices[0]].KeyField.DisplayValue;
                    else
                        fieldBase.DisplayValue = "";
                }
                else
                {
                    InternalTrace.Error("no list set");
                }
            }
        }

        if (SelectedIndexChanged != null)
            SelectedIndexChanged.Invoke(sender, e);
    }

    public event AfterLabelEditEventHandler? AfterLabelEdit;

    /// <summary>
    /// A null Label cancels the edit, and so does having no subscriber; otherwise the handler's
    /// result decides. Any edit outside a load schedules a reload.
    /// </summary>
    private void listView1_AfterLabelEdit(object? sender, LabelEditEventArgs e)
    {
        if (!binding)
        {
            if (e.Label != null)
            {
                if (AfterLabelEdit == null)
                {
                    e.CancelEdit = true;
                }
                else
                {
                    FieldBase? field;

                    if (listView1.Items[e.Item].Tag != null)
                        field = (FieldBase)listView1.Items[e.Item].Tag;
                    else
                        field = null;

                    e.CancelEdit = !AfterLabelEdit.Invoke(field, e.Label);
                }
            }
            else
            {
                e.CancelEdit = true;
            }

            loadData = true;
        }
    }

    /// <summary>
    /// Performs the reload deferred by listView1_AfterLabelEdit, clearing the flag first so it runs
    /// once.
    /// </summary>
    protected override void OnIdle()
    {
        if (loadData)
        {
            loadData = false;
            LoadData();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.listView1 = new System.Windows.Forms.ListView();
        this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
        this.SuspendLayout();
        // 
        // listView1
        // 
        this.listView1.Alignment = System.Windows.Forms.ListViewAlignment.Left;
        this.listView1.AutoArrange = false;
        this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
        this.listView1.LabelEdit = true;
        this.listView1.Location = new System.Drawing.Point(0, 0);
        this.listView1.Name = "listView1";
        this.listView1.Size = new System.Drawing.Size(150, 150);
        this.listView1.TabIndex = 1;
        this.listView1.UseCompatibleStateImageBehavior = false;
        this.listView1.View = System.Windows.Forms.View.Details;
        this.listView1.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView1_AfterLabelEdit);
        this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
        // 
        // columnHeader1
        // 
        this.columnHeader1.Width = 121;
        // 
        // UserControlListBox
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.listView1);
        this.Name = "UserControlListBox";
        this.ResumeLayout(false);
    }
}
