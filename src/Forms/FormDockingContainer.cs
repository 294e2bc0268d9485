using System.Drawing;
using System.Windows.Forms;

namespace utilUIDotNet.Forms
{
	/// <summary>
	/// Summary description for FormDockingContainer.
	/// </summary>
	public class FormDockingContainer : FormBase
	{
		#region Hide DockingContainer in taskbar
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		#endregion Hide DockingContainer in taskbar

		#region Construction
		/// <summary>
		/// HideOnClose is true, unlike FormChild. The form is borderless and has no taskbar entry
		/// or control box.
		/// </summary>
		public FormDockingContainer() 
		{
			InitializeComponent();
			HideOnClose = true;
		}
		#endregion Construction

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// FormDockingContainer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormDockingContainer";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "FormDockingContainer";
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code
	}
}
