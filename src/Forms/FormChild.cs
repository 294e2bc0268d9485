using System;
using System.Drawing;
using System.Windows.Forms;

namespace utilUIDotNet.Forms
{
	/// <summary>
	/// Summary description for FormChild.
	/// </summary>
	public class FormChild : FormBase
	{
		private System.ComponentModel.IContainer components;

		#region Construction
		/// <summary>
		/// Parented to the process main window. HideOnClose is false here, unlike
		/// FormDockingContainer.
		/// </summary>
		public FormChild() 
		{
			InitializeComponent();
			HideOnClose = false;
			SetParent(GetCurrentProcessMainWindowHandle);	// default to application window
		}

		/// <summary>
		/// A zero handle falls back to the process main window.
		/// </summary>
		public FormChild(IntPtr parent) 
		{
			InitializeComponent();
			HideOnClose = false;
			if (parent != IntPtr.Zero)
				SetParent(parent);
			else
				SetParent(GetCurrentProcessMainWindowHandle);	// default to application window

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
			// FormChild
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "FormChild";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "FormChild";
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code
	}
}
