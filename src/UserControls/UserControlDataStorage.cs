/*
 * Lets the user pick, type, save, delete, import or export named entries held in a combo box, and
 * reports each action through the base class Callback as a DataStorageEventArgs. Each action
 * carries the combo box text and selected index. SendCallback builds that message and first asks
 * for confirmation before a Delete. UpdateButtons enables Delete only when a list item is
 * selected, and enables Save only for a real name. It runs after every text change and every list
 * change made from code. The preventSelectionChanged flag keeps list changes made from code from
 * being reported as a user Load.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using utilUIDotNet.Controls;
using utilUIDotNet.Util;
using CutilDotNet.Resource;
using CutilDotNet.Translation;

#endregion

namespace utilUIDotNet.UserControls
{
	[ToolboxItem(true)]
	public class UserControlDataStorage : UserControlBase
	{
		// -------------------------------------------------------------------//

		public enum EventType
		{
			Load,
			Save,
			Delete,
			Import,
			Export
		}

		// -------------------------------------------------------------------//

		public class DataStorageEventArgs : CutilDotNet.Util.DotNetCallbackArgs
		{
			private int index;
			private string name;
			private EventType type;

			// ---------------------------------------------------------------//

			public int Index
			{
				get { return index; }
			}

			// ---------------------------------------------------------------//

			public string Name
			{
				get { return name; }
			}

			// ---------------------------------------------------------------//

			public EventType Type
			{
				get { return type; }
			}

			// ---------------------------------------------------------------//

			public DataStorageEventArgs(EventType type, int index, string name)
			{
				this.type = type;
				this.index = index;
				this.name = name;
			}
		}

		// -------------------------------------------------------------------//

		private bool preventSelectionChanged;
		/// <summary>
		/// Set in the constructor to the translated placeholder in angle brackets. UpdateButtons
		/// disables Save for any text that starts with it.
		/// </summary>
		private string emptyText;

		private bool isExportAvailable;
		/// <summary>
		/// The constructor sets this to true. When true, SendCallback asks Yes/No before sending a
		/// Delete for a non-empty name.
		/// </summary>
		private bool confirmDelete;

		// -------------------------------------------------------------------//

		private IContainer components;
		private ControlPanel controlPanelExport;
		private ControlFlatButton controlFlatButtonImport;
		private ControlFlatButton controlFlatButtonExport;
		private ControlPanel controlPanelStorage;
		private ControlComboBox controlComboBoxName;
		private ControlFlatButton controlFlatButtonDelete;
		private ControlFlatButton controlFlatButtonSave;
		private ControlLabel controlLabelSeparator;

		// -------------------------------------------------------------------//

		private ComboBox.ObjectCollection Items
		{
			get { return controlComboBoxName.Items; }
		}

		// -------------------------------------------------------------------//

		#region Properties

		public int ItemCount
		{
			get { return controlComboBoxName.Items.Count; }
		}

		// -------------------------------------------------------------------//

		[Browsable(false)]
		public string EmptyText
		{
			get { return emptyText; }
			set { emptyText = value; }
		}

		// -------------------------------------------------------------------//

		[Description("Shows import and export buttons")]
		[DefaultValue(false)]
		public bool IsExportAvailable
		{
			get { return isExportAvailable; }
			set
			{
				// Only a real change touches the panel. The field starts false, so the constructor
				// applies the panel's visibility itself.
				if (value != isExportAvailable)
				{
					isExportAvailable = value;
					controlPanelExport.Visible = value;
				}
			}
		}

		// -------------------------------------------------------------------//

		public bool ConfirmDelete
		{
			get { return confirmDelete; }
			set { confirmDelete = value; }
		}

		// -------------------------------------------------------------------//

		public string SelectedText
		{
			get { return controlComboBoxName.Text; }
			set
			{
				// Null and empty values are ignored, so this setter cannot clear the box.
				if (!string.IsNullOrEmpty(value))
				{
					// While this flag is true, controlComboBoxName_SelectedIndexChanged sends no
					// Load for a selection made from code.
					preventSelectionChanged = true;

					int index = controlComboBoxName.Items.IndexOf(value);
					// For a name not in the list, IndexOf gives -1 and no item is selected.
					// UpdateButtons then disables Delete, but Save stays enabled for a real name.
					controlComboBoxName.SelectedIndex = index;
					if (index == -1)
					{
						// Item not available, that's why the user entered
						// this name separately.
						// Set text here.
						controlComboBoxName.Text = value;
					}

					UpdateButtons();

					preventSelectionChanged = false;
				}
			}
		}

		#endregion

		// -------------------------------------------------------------------//

		#region Construction & Destruction

		public UserControlDataStorage()
		{
			Font = utilUI.Fonts.DefaultFont;

			preventSelectionChanged = false;
			isExportAvailable = false;
			confirmDelete = true;

			InitializeComponent();

			// DropDown style lets the user type a name that is not in the list. SelectedText and
			// Save depend on this.
			controlComboBoxName.DropDownStyle = ComboBoxStyle.DropDown;

			// With the fallback text, the placeholder becomes "< unbenannt >".
			emptyText = "< " + TrtMsg.Get(TrtMsg.Group.CustControl, 1467, "unbenannt") + " >";

			// ---------------------------------------------------------------//

			const string PrefixDefault = "mgr_db_";

			ResourceImageList imageList = utilUI.ResourceImageList.Default;

			controlFlatButtonSave.TooltipText = TrtMsg.Get(TrtMsg.Group.CustControl, 2012, "Speichern");
			controlFlatButtonSave.BackColor = BackColor;
			Bitmap bmp = imageList.GetBitmap(PrefixDefault + "store_",
				utilUI.Colors.TransparencyImage);
			// A missing bitmap leaves the null image that InitializeComponent assigned. The same
			// applies to the other three buttons.
			if (bmp != null)
			{
				controlFlatButtonSave.Image = bmp;
			}

			controlFlatButtonDelete.TooltipText = TrtMsg.Get(TrtMsg.Group.CustControl, 2176, "Löschen");
			controlFlatButtonDelete.BackColor = BackColor;
			bmp = imageList.GetBitmap("del_16_", utilUI.Colors.TransparencyImage);
			if (bmp != null)
			{
				controlFlatButtonDelete.Image = bmp;
			}

			controlFlatButtonImport.TooltipText = TrtMsg.Get(TrtMsg.Group.CustControl, 7092, "Importieren");
			controlFlatButtonImport.BackColor = BackColor;
			bmp = imageList.GetBitmap("open_16_", utilUI.Colors.TransparencyImage);
			if (bmp != null)
			{
				controlFlatButtonImport.Image = bmp;
			}

			controlFlatButtonExport.TooltipText = TrtMsg.Get(TrtMsg.Group.CustControl, 3155, "Exportieren");
			controlFlatButtonExport.BackColor = BackColor;
			bmp = imageList.GetBitmap("store_16_", utilUI.Colors.TransparencyImage);
			if (bmp != null)
			{
				controlFlatButtonExport.Image = bmp;
			}

			// Applied here because the IsExportAvailable setter reacts only to a change from the
			// current value.
			controlPanelExport.Visible = isExportAvailable;
			// The list starts empty, so this call disables both Delete and Save.
			UpdateButtons();
		}

		#endregion

		// -------------------------------------------------------------------//

		/// <summary>
		/// Adds an item with the specified <paramref name="value"/> to the
		/// <see cref="UserControlDataStorage"/> if it does not
		/// already exist in the collection.  The item is added to the current
		/// collection of items contained in the <see cref="UserControlDataStorage"/>.
		/// The new item appears at the end of the list.
		/// </summary>
		public void AddItem(string value)
		{
			// Duplicates are skipped by string equality, so names that differ only in case are
			// both added. Adding does not change the selection, so no Load is sent.
			if (!string.IsNullOrEmpty(value) &&
				!controlComboBoxName.Items.Contains(value))
			{
				controlComboBoxName.Items.Add(value);
			}
		}

		// -------------------------------------------------------------------//

		/// <summary>
		/// Removes the specified <paramref name="value"/> item from the
		/// <see cref="ComboBox"/>.
		/// </summary>
		public void RemoveItem(string value)
		{
			if (value != null && value.Length > 0)
			{
				// As with SelectedText, a selection that the change moves sends no Load.
				preventSelectionChanged = true;
				Items.Remove(value);
				// Runs while the flag is still set, and re-evaluates both buttons against the
				// selection and text that remain.
				UpdateButtons();
				preventSelectionChanged = false;
			}
		}

		// -------------------------------------------------------------------//

		/// <summary>
		/// <see cref="UserControlDataStorage"/> will remove the entire collection of items
		/// from its <see cref="ComboBox"/>.
		/// </summary>
		public void ClearItems()
		{
			preventSelectionChanged = true;
			// The flag suppresses any Load that clearing the selection would otherwise send.
			Items.Clear();
			UpdateButtons();
			preventSelectionChanged = false;
		}

		// -------------------------------------------------------------------//

		private void SendCallback(EventType type)
		{
			// Both values are read before any dialog. For a typed name not in the list, the index
			// is -1, so a Save carries Index -1 together with that name.
			string selectedText = controlComboBoxName.Text;
			int selectedIndex = controlComboBoxName.SelectedIndex;

			// ---------------------------------------------------------------//

			// Confirm delete
			if (type == EventType.Delete && confirmDelete &&
				!string.IsNullOrEmpty(selectedText))
			{
				// With the fallback text and a selected name "Report A", the message reads
				// "<Report A> wirklich löschen?".
				string message = TrtMsg.Get(TrtMsg.Group.ReturnVal, 1663
					/*<%s> wirklich löschen?*/,
					"<%s> wirklich löschen?").Replace(
						"%s", selectedText);
				if (MessageControl.ShowYesNo(message,
					TrtMsg.Get(TrtMsg.Group.CustControl, 2176, "Löschen")) ==
					DialogResult.No)
				{
					// Answering No ends here, so no Delete callback is sent.
					return;
				}
			}

			// ---------------------------------------------------------------//

			Callback(new DataStorageEventArgs(type, selectedIndex, selectedText));
		}

		// -------------------------------------------------------------------//

		private void UpdateButtons()
		{
			// Only a selected list item can be deleted. A typed name that is not in the list
			// leaves Delete disabled.
			controlFlatButtonDelete.Enabled = (controlComboBoxName.SelectedIndex
				!= -1);

			// The "<" test also covers the constructor's emptyText, which begins with "<". The
			// emptyText test matters only for a custom EmptyText that starts with another
			// character. For example, "Draft" enables Save, while "<Draft" and "" disable it.
			if (string.IsNullOrEmpty(SelectedText) ||
				SelectedText.StartsWith(emptyText) ||
				SelectedText.StartsWith("<"))
			{
				controlFlatButtonSave.Enabled = false;
			}
			else
			{
				controlFlatButtonSave.Enabled = true;
			}
		}

		// -------------------------------------------------------------------//

		#region Instance event handlers

		private void controlFlatButtonSave_Click(object sender, EventArgs e)
		{
			SendCallback(EventType.Save);
		}

		private void controlFlatButtonDelete_Click(object sender, EventArgs e)
		{
			SendCallback(EventType.Delete);
		}

		private void controlFlatButtonImport_Click(object sender, EventArgs e)
		{
			SendCallback(EventType.Import);
		}

		private void controlFlatButtonExport_Click(object sender, EventArgs e)
		{
			SendCallback(EventType.Export);
		}

		private void controlComboBoxName_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only a selection the user makes sends Load. AddItem, RemoveItem, ClearItems and
			// SelectedText change the list or the selection from code without sending it.
			if (!preventSelectionChanged)
			{
				SendCallback(EventType.Load);
			}
		}

		private void UserControlDataStorage_VisibleChanged(object sender, EventArgs e)
		{
			// Button states are refreshed each time the control is shown, so they match the text
			// and selection set while it was hidden.
			if (Visible)
			{
				UpdateButtons();
			}
		}

		private void controlComboBoxName_TextChanged(object sender, EventArgs e)
		{
			// Fires both for typing and for a new selection, so Save follows each keystroke.
			UpdateButtons();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			// After each resize, the control and its children are repainted at once.
			Refresh();
		}

		#endregion

		// -------------------------------------------------------------------//

		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			// Releases the designer container, if one exists, before the base class cleans up the
			// controls.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		// -------------------------------------------------------------------//

		private void InitializeComponent()
		{
			controlPanelExport = new ControlPanel();
			controlLabelSeparator = new ControlLabel();
			controlFlatButtonImport = new ControlFlatButton();
			controlFlatButtonExport = new ControlFlatButton();
			controlPanelStorage = new ControlPanel();
			controlComboBoxName = new ControlComboBox();
			controlFlatButtonDelete = new ControlFlatButton();
			controlFlatButtonSave = new ControlFlatButton();
			controlPanelExport.SuspendLayout();
			controlPanelStorage.SuspendLayout();
			SuspendLayout();
			//
			// controlPanelExport
			//
			controlPanelExport.BorderColor = Color.Empty;
			controlPanelExport.BorderStyle = utilUIDotNet.Controls.BorderStyle.None;
			controlPanelExport.Controls.Add(controlLabelSeparator);
			controlPanelExport.Controls.Add(controlFlatButtonImport);
			controlPanelExport.Controls.Add(controlFlatButtonExport);
			controlPanelExport.Dock = DockStyle.Right;
			controlPanelExport.Location = new Point(526, 0);
			controlPanelExport.Name = "controlPanelExport";
			controlPanelExport.Size = new Size(63, 28);
			controlPanelExport.TabIndex = 12;
			//
			// controlLabelSeparator
			//
			controlLabelSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			controlLabelSeparator.Font = new Font("Segoe UI", 9f);
			controlLabelSeparator.Location = new Point(0, 4);
			controlLabelSeparator.Name = "controlLabelSeparator";
			controlLabelSeparator.Size = new Size(2, 19);
			controlLabelSeparator.Style = ControlLabelStyle.Standard;
			controlLabelSeparator.TabIndex = 12;
			controlLabelSeparator.Text = "controlLabel1";
			controlLabelSeparator.TooltipText = "";
			controlLabelSeparator.WordWrap = true;
			//
			// controlFlatButtonImport
			//
			controlFlatButtonImport.BackColor = SystemColors.ControlDark;
			controlFlatButtonImport.CheckedState = ControlFlatButton.CheckedStates.Off;
			controlFlatButtonImport.HorizontalOffset = 0;
			controlFlatButtonImport.Image = null;
			controlFlatButtonImport.Location = new Point(5, 1);
			controlFlatButtonImport.Name = "controlFlatButtonImport";
			controlFlatButtonImport.Size = new Size(27, 24);
			controlFlatButtonImport.Style = ControlFlatButton.Styles.ToolStripLike;
			controlFlatButtonImport.TabIndex = 11;
			controlFlatButtonImport.Text = "Save";
			controlFlatButtonImport.TextAlign = HorizontalAlignment.Center;
			controlFlatButtonImport.TooltipText = "";
			controlFlatButtonImport.TransparentColor = Color.Empty;
			controlFlatButtonImport.Click += new EventHandler(controlFlatButtonImport_Click);
			//
			// controlFlatButtonExport
			//
			controlFlatButtonExport.BackColor = SystemColors.ControlDark;
			controlFlatButtonExport.CheckedState = ControlFlatButton.CheckedStates.Off;
			controlFlatButtonExport.HorizontalOffset = 0;
			controlFlatButtonExport.Image = null;
			controlFlatButtonExport.Location = new Point(34, 1);
			controlFlatButtonExport.Name = "controlFlatButtonExport";
			controlFlatButtonExport.Size = new Size(27, 24);
			controlFlatButtonExport.Style = ControlFlatButton.Styles.ToolStripLike;
			controlFlatButtonExport.TabIndex = 10;
			controlFlatButtonExport.Text = "Delete";
			controlFlatButtonExport.TextAlign = HorizontalAlignment.Center;
			controlFlatButtonExport.TooltipText = "";
			controlFlatButtonExport.TransparentColor = Color.Empty;
			controlFlatButtonExport.Click += new EventHandler(controlFlatButtonExport_Click);
			//
			// controlPanelStorage
			//
			controlPanelStorage.BorderColor = Color.Empty;
			controlPanelStorage.BorderStyle = utilUIDotNet.Controls.BorderStyle.None;
			controlPanelStorage.Controls.Add(controlComboBoxName);
			controlPanelStorage.Controls.Add(controlFlatButtonDelete);
			controlPanelStorage.Controls.Add(controlFlatButtonSave);
			controlPanelStorage.Dock = DockStyle.Fill;
			controlPanelStorage.Location = new Point(0, 0);
			controlPanelStorage.Name = "controlPanelStorage";
			controlPanelStorage.Size = new Size(526, 28);
			controlPanelStorage.TabIndex = 13;
			//
			// controlComboBoxName
			//
			controlComboBoxName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			controlComboBoxName.DropDownWidth = 121;
			controlComboBoxName.Font = new Font("Segoe UI", 9f);
			controlComboBoxName.ItalicItem = -1;
			controlComboBoxName.Location = new Point(2, 3);
			controlComboBoxName.Margin = new Padding(0);
			controlComboBoxName.Name = "controlComboBoxName";
			controlComboBoxName.ReadOnly = false;
			controlComboBoxName.Size = new Size(462, 24);
			controlComboBoxName.TabIndex = 16;
			controlComboBoxName.UseItalicItem = false;
			controlComboBoxName.SelectedIndexChanged += new EventHandler(controlComboBoxName_SelectedIndexChanged);
			controlComboBoxName.TextChanged += new EventHandler(controlComboBoxName_TextChanged);
			//
			// controlFlatButtonDelete
			//
			controlFlatButtonDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			controlFlatButtonDelete.BackColor = SystemColors.ControlDark;
			controlFlatButtonDelete.CheckedState = ControlFlatButton.CheckedStates.Off;
			controlFlatButtonDelete.HorizontalOffset = 0;
			controlFlatButtonDelete.Image = null;
			controlFlatButtonDelete.Location = new Point(497, 1);
			controlFlatButtonDelete.Name = "controlFlatButtonDelete";
			controlFlatButtonDelete.Size = new Size(27, 24);
			controlFlatButtonDelete.Style = ControlFlatButton.Styles.ToolStripLike;
			controlFlatButtonDelete.TabIndex = 14;
			controlFlatButtonDelete.Text = "Delete";
			controlFlatButtonDelete.TextAlign = HorizontalAlignment.Center;
			controlFlatButtonDelete.TooltipText = "";
			controlFlatButtonDelete.TransparentColor = Color.Empty;
			controlFlatButtonDelete.Click += new EventHandler(controlFlatButtonDelete_Click);
			//
			// controlFlatButtonSave
			//
			controlFlatButtonSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			controlFlatButtonSave.BackColor = SystemColors.ControlDark;
			controlFlatButtonSave.CheckedState = ControlFlatButton.CheckedStates.Off;
			controlFlatButtonSave.HorizontalOffset = 0;
			controlFlatButtonSave.Image = null;
			controlFlatButtonSave.Location = new Point(468, 1);
			controlFlatButtonSave.Name = "controlFlatButtonSave";
			controlFlatButtonSave.Size = new Size(27, 24);
			controlFlatButtonSave.Style = ControlFlatButton.Styles.ToolStripLike;
			controlFlatButtonSave.TabIndex = 15;
			controlFlatButtonSave.Text = "Save";
			controlFlatButtonSave.TextAlign = HorizontalAlignment.Center;
			controlFlatButtonSave.TooltipText = "";
			controlFlatButtonSave.TransparentColor = Color.Empty;
			controlFlatButtonSave.Click += new EventHandler(controlFlatButtonSave_Click);
			//
			// UserControlDataStorage
			//
			AutoScaleDimensions = new SizeF(7f, 15f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(controlPanelStorage);
			Controls.Add(controlPanelExport);
			Name = "UserControlDataStorage";
			Size = new Size(589, 28);
			VisibleChanged += new EventHandler(UserControlDataStorage_VisibleChanged);
			controlPanelExport.ResumeLayout(false);
			controlPanelStorage.ResumeLayout(false);
			ResumeLayout(false);
		}

		#endregion
	}
}
