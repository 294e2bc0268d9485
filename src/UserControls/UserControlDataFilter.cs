/*
 * Hosts a search text box in a filter bar and reports each change of its text as a filter
 * expression through the base class Callback. Typing stores the text in FilterExpr and calls
 * UpdateFilter, which sends a DataFilterEventArgs. The reset button only empties the box, and the
 * resulting TextChanged sends the empty expression. Callers may also set FilterExpr and call
 * UpdateFilter directly.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using utilUIDotNet.Controls;
using utilUIDotNet.Util;
using CutilDotNet.Translation;
using CutilDotNet.Util;

#endregion

namespace utilUIDotNet.UserControls
{
	[ToolboxItem(true)]
	public class UserControlDataFilter : UserControlBase
	{
		// -------------------------------------------------------------------//

		public class DataFilterEventArgs : DotNetCallbackArgs
		{
			public DataFilterEventArgs(string filter)
			{
				FilterExpr = filter;
			}

			// ---------------------------------------------------------------//

			public string FilterExpr { get; set; }
		}

		// -------------------------------------------------------------------//

		private IContainer components;
		private ControlPanel controlPanelFilter;
		private ControlButton controlButtonFilter;
		private utilUIDotNet.Controls.Basic.ControlTextBox controlTextBoxFilter;
		private ControlFlatButton controlFlatButtonDelete;

		// -------------------------------------------------------------------//

		#region Properties

		public string FilterExpr { get; set; }

		#endregion

		// -------------------------------------------------------------------//

		#region Instance Construction

		public UserControlDataFilter()
		{
			// InitializeComponent has to run first, because the lines below set properties on the
			// controls it creates.
			InitializeComponent();
			Font = utilUI.Fonts.DefaultFont;
			controlTextBoxFilter.SearchField = true;
			controlButtonFilter.Image =
				utilUI.ResourceImageList.GetBitmap("mgr_layer_filter_", utilUI.Colors.TransparencyImage);
			controlFlatButtonDelete.TooltipText =
				TrtMsg.Get(TrtMsg.Group.CustControl, 6024 /*Zurücksetzen*/, "Zurücksetzen");
			controlFlatButtonDelete.Image =
				utilUI.ResourceImageList.GetBitmap("del_16_", utilUI.Colors.TransparencyImage);
		}

		#endregion

		// -------------------------------------------------------------------//

		public void UpdateFilter()
		{
			// FilterExpr has a public setter, so the value sent can differ from the text currently
			// shown in the box.
			Callback(new DataFilterEventArgs(FilterExpr));
		}

		// -------------------------------------------------------------------//

		#region Instance event handlers

		private void controlTextBoxFilter_TextChanged(object sender, EventArgs e)
		{
			FilterExpr = controlTextBoxFilter.Text;
			UpdateFilter();
		}

		// -------------------------------------------------------------------//

		private void controlFlatButtonDelete_Click(object sender, EventArgs e)
		{
			// Setting the text raises TextChanged, which sends an empty filter through the handler
			// above. If the box is already empty, TextChanged does not fire and no callback is
			// sent.
			controlTextBoxFilter.Text = string.Empty;
		}

		#endregion

		// -------------------------------------------------------------------//

		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		// -------------------------------------------------------------------//

		private void InitializeComponent()
		{
			controlPanelFilter = new ControlPanel();
			controlFlatButtonDelete = new ControlFlatButton();
			controlButtonFilter = new ControlButton();
			controlTextBoxFilter = new utilUIDotNet.Controls.Basic.ControlTextBox();
			controlPanelFilter.SuspendLayout();
			SuspendLayout();
			//
			// controlPanelFilter
			//
			controlPanelFilter.BorderColor = Color.Empty;
			controlPanelFilter.BorderStyle = utilUIDotNet.Controls.BorderStyle.None;
			controlPanelFilter.Controls.Add(controlFlatButtonDelete);
			controlPanelFilter.Controls.Add(controlButtonFilter);
			controlPanelFilter.Controls.Add(controlTextBoxFilter);
			controlPanelFilter.Dock = DockStyle.Fill;
			controlPanelFilter.Location = new Point(0, 0);
			controlPanelFilter.Name = "controlPanelFilter";
			controlPanelFilter.Size = new Size(589, 28);
			controlPanelFilter.TabIndex = 13;
			//
			// controlFlatButtonDelete
			//
			controlFlatButtonDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			controlFlatButtonDelete.BackColor = Color.Transparent;
			controlFlatButtonDelete.CheckedState = ControlFlatButton.CheckedStates.Off;
			controlFlatButtonDelete.HorizontalOffset = 0;
			controlFlatButtonDelete.Image = null;
			controlFlatButtonDelete.Location = new Point(559, 1);
			controlFlatButtonDelete.Name = "controlFlatButtonDelete";
			controlFlatButtonDelete.Size = new Size(27, 24);
			controlFlatButtonDelete.Style = ControlFlatButton.Styles.ToolStripLike;
			controlFlatButtonDelete.TabIndex = 16;
			controlFlatButtonDelete.Text = "Save";
			controlFlatButtonDelete.TextAlign = HorizontalAlignment.Center;
			controlFlatButtonDelete.TooltipText = "";
			controlFlatButtonDelete.TransparentColor = Color.Empty;
			controlFlatButtonDelete.Click += new EventHandler(controlFlatButtonDelete_Click);
			//
			// controlButtonFilter
			//
			controlButtonFilter.BackColor = Color.Transparent;
			controlButtonFilter.ButtonStyle = ButtonStyles.FlatWithoutBorders;
			controlButtonFilter.Enabled = false;
			controlButtonFilter.FlatAppearance.BorderColor = Color.White;
			controlButtonFilter.FlatAppearance.BorderSize = 0;
			controlButtonFilter.FlatAppearance.MouseDownBackColor = Color.Transparent;
			controlButtonFilter.FlatAppearance.MouseOverBackColor = Color.Transparent;
			controlButtonFilter.FlatStyle = FlatStyle.Flat;
			controlButtonFilter.Font = new Font("Segoe UI", 9f);
			controlButtonFilter.Image = null;
			controlButtonFilter.Label = "";
			controlButtonFilter.Location = new Point(0, 0);
			controlButtonFilter.Name = "controlButtonFilter";
			controlButtonFilter.Size = new Size(26, 28);
			controlButtonFilter.TabIndex = 4;
			controlButtonFilter.TooltipText = "";
			controlButtonFilter.UseVisualStyleBackColor = false;
			//
			// controlTextBoxFilter
			//
			controlTextBoxFilter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			controlTextBoxFilter.EditableOnFocus = false;
			controlTextBoxFilter.Font = new Font("Segoe UI", 9f);
			controlTextBoxFilter.Location = new Point(32, 2);
			controlTextBoxFilter.Name = "controlTextBoxFilter";
			controlTextBoxFilter.Size = new Size(522, 23);
			controlTextBoxFilter.TabIndex = 3;
			controlTextBoxFilter.TooltipText = "";
			controlTextBoxFilter.TextChanged += new EventHandler(controlTextBoxFilter_TextChanged);
			//
			// UserControlDataFilter
			//
			AutoScaleDimensions = new SizeF(7f, 15f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(controlPanelFilter);
			Name = "UserControlDataFilter";
			Size = new Size(589, 28);
			controlPanelFilter.ResumeLayout(false);
			controlPanelFilter.PerformLayout();
			ResumeLayout(false);
		}

		#endregion
	}
}
