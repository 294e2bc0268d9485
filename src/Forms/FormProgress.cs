/*
 * Shows a progress bar and a message line in a small fixed dialog without a control box. Callers
 * either set Progress directly as a fraction, or set MaxValue and advance with PerformStep, which
 * derives the fraction itself. Each Message change recenters the window on the primary screen's
 * working area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using utilUIDotNet.UserControls;

namespace utilUIDotNet.Forms
{
	public class FormProgress : FormChild
	{
		#region Construction
		public FormProgress() 
		{
			InitializeComponent();
			this.userControlProgressBar1.Progress = 0.0;
			maxValue = 0;
			currentValue = 0;
			mainWindowHandle = IntPtr.Zero;
		}
		#endregion Construction

		#region Operations

		public string Title 
		{ 
			set 
			{ 
				this.Text = value; 
				this.Refresh();
				// Also refreshes the parent when ParentHandle resolves to a Form, so the new
				// caption is painted at once.
				if (ParentHandle != IntPtr.Zero)
				{
					Control C = Control.FromHandle(ParentHandle);
					if (C != null && C is Form)
						C.Refresh();
				}
			} 
		}

		public int MaxValue 
		{ 
			get { return maxValue; } 
			set { maxValue = value; } 
		}

		public int CurrentValue 
		{ 
			get { return currentValue; } 
			set { currentValue = value; } 
		}

		public double Progress 
		{ 
			set 
			{ 
				userControlProgressBar1.Progress = value; 
			} 
		}

		public string Message 
		{ 
			set 
			{ 
				labelMessage.Text = value; 
				labelMessage.Refresh(); 
				CheckPosition();
			} 
		}

		/// <summary>
		/// A step that would pass MaxValue is ignored, not clamped: with MaxValue 10 and
		/// CurrentValue 8, PerformStep(3) changes nothing, while PerformStep(2) sets CurrentValue
		/// 10 and Progress 1.0.
		/// </summary>
		public void PerformStep(int stepCount)
		{
			if (currentValue + stepCount <= maxValue)
			{
				currentValue += stepCount;
				Progress = (float)currentValue / (float)maxValue;
			}
		}
		#endregion Operations
		#region Utility Methods

		private void CheckPosition()
		{
			// Integer division centers on the working area, which excludes the taskbar: a
			// 1920-wide area at origin and a 301-wide form give Left 809.
			int wantLeft = Screen.PrimaryScreen.WorkingArea.Left + (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
			int wantTop = Screen.PrimaryScreen.WorkingArea.Top + (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
			if (wantLeft != this.Left || wantTop != this.Top)
			{
				this.Left = wantLeft;
				this.Top = wantTop;
				this.Refresh();
			}
		}
		#endregion Utility Methods

		#region Chaos

		#region Members

		private int currentValue;
		private int maxValue;
		IntPtr mainWindowHandle;

		private UserControlProgressBar userControlProgressBar1;
		private System.Windows.Forms.Label labelMessage;
		private System.ComponentModel.IContainer components;

		#endregion Members

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.userControlProgressBar1 = new utilUIDotNet.UserControls.UserControlProgressBar();
			this.labelMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// userControlProgressBar1
			// 
			this.userControlProgressBar1.Font = new System.Drawing.Font("Arial", 8F);
			this.userControlProgressBar1.Location = new System.Drawing.Point(12, 12);
			this.userControlProgressBar1.Name = "userControlProgressBar1";
			this.userControlProgressBar1.Size = new System.Drawing.Size(277, 15);
			this.userControlProgressBar1.TabIndex = 0;
			// 
			// labelMessage
			// 
			this.labelMessage.AutoSize = true;
			this.labelMessage.BackColor = System.Drawing.Color.Transparent;
			this.labelMessage.Location = new System.Drawing.Point(10, 33);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(35, 13);
			this.labelMessage.TabIndex = 1;
			this.labelMessage.Text = "label1";
			// 
			// FormProgress
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(301, 51);
			this.ControlBox = false;
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.userControlProgressBar1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Location = new System.Drawing.Point(0, 0);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormProgress";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Windows Form Designer generated code
		#endregion Chaos
	}
}
