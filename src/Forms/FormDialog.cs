/*
 * A FormBase variant for dialogs that really closes instead of hiding. With ShowCentered it is
 * centered on the working area of the screen under the mouse each time it becomes visible.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace utilUIDotNet.Forms
{
	/// <summary>
	/// Summary description for FormDialog.
	/// </summary>
	[DesignerCategory("Forms")]
	public class FormDialog : FormBase
	{
		#region "Member"
		private bool showCentered;
		private System.ComponentModel.IContainer components;

		#endregion

		#region "Constructor"
		public FormDialog()
		{
			// This call is required by the Windows Forms Designer.
			InitializeComponent();

			// This overrides FormBase's default of true, so FormClosing no longer cancels the
			// close.
			this.HideOnClose = false;
		}
		#endregion

		#region "Properties"
		[Browsable(true)]
		[Description("Positions the dialog at the center of the working area")]
		[DefaultValue(false)]
		public bool ShowCentered
		{
			get { return this.showCentered; }
			set { this.showCentered = value;}
		}

		#endregion
		
		private void FormDialog_VisibleChanged(object sender, System.EventArgs e)
		{
			// For a working area of 1920x1040 at (0,0) and a 400x300 dialog, Left becomes 760 and
			// Top 370.
			if (this.Visible && this.showCentered && !this.DesignMode)
			{
                Rectangle screen = Screen.GetWorkingArea(Control.MousePosition);
                this.Left = screen.Left + (screen.Width - this.Width) / 2;
				this.Top = screen.Top + (screen.Height - this.Height) / 2;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// FormDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "FormDialog";
			this.Text = "FormDialog";
			this.VisibleChanged += new System.EventHandler(this.FormDialog_VisibleChanged);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
