#region Imports

using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

#endregion Imports

namespace utilUIDotNet.Forms
{
	/// <summary>
	/// Zusammenfassung für FormSelectionRectangle.
	/// </summary>
	public class FormSelectionRectangle : System.Windows.Forms.Form
	{
		#region Members

		private Rectangle parentBounds;
		private System.ComponentModel.IContainer components;
		#endregion Members

		#region Construction

		/// <summary>
		/// Translucent highlight-colored overlay at 30% opacity. An empty ParentBounds disables all
		/// clamping.
		/// </summary>
		public FormSelectionRectangle()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);
			base.BackColor = SystemColors.Highlight;
			Opacity = 0.3;
			parentBounds = Rectangle.Empty;
		}

		#region Overrides

		protected override CreateParams CreateParams
		{
			// prevents flickering when redrawing bounding rectangle
			get
			{
				CreateParams ret = base.CreateParams;
				ret.ExStyle |= 0x00000020; //WS_EX_TRANSPARENT
				return ret;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// draw nothing here
		}

		/// <summary>
		/// Draws the border inside the client area, in a darker shade of the highlight color.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground (e);

			Color borderColor = ControlPaint.Dark(SystemColors.Highlight);
			ControlPaint.DrawBorder(e.Graphics, new Rectangle(0, 0, Width, Height), borderColor, ButtonBorderStyle.Solid);
		}
		#endregion Overrides
		#endregion Construction

		#region Properties

		/// <summary>
		/// Hides the setter, so callers cannot change the highlight color.
		/// </summary>
		public new Color BackColor
		{
			get { return base.BackColor; }
		}

		public Rectangle ParentBounds
		{
			get { return parentBounds; }
			set { parentBounds = value; }
		}

		/// <summary>
		/// Shrinks the size so that the right and bottom edges stay inside ParentBounds. With Right
		/// 500, Left 450 and width 100, the width becomes 50. It uses the current Left/Top, so set
		/// Location first.
		/// </summary>
		public new Size Size
		{
			get { return base.Size; }
			set
			{
				if (parentBounds != Rectangle.Empty)
				{
					if (parentBounds.Right < this.Left + value.Width)
						value.Width = parentBounds.Right - this.Left;
					if (parentBounds.Bottom < this.Top + value.Height)
						value.Height = parentBounds.Bottom - this.Top;
				}

				base.Size = value;
			}
		}

		/// <summary>
		/// Only the left and top edges are clamped. The right and bottom edges are left to Size.
		/// </summary>
		public new Point Location
		{
			get { return base.Location; }
			set
			{
				if (parentBounds != Rectangle.Empty)
				{
					if (parentBounds.Left > value.X)
						value.X = parentBounds.Left;
					if (parentBounds.Top > value.Y)
						value.Y = parentBounds.Top;
				}

				base.Location = value;
			}
		}
		#endregion Properties

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FormSelectionRectangle));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSelectionRectangle";
            // ShowIcon stays true: Mono frames a window without an icon as a dialog, and a selection
            // narrower than that frame gets a negative size that X11 refuses.
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

		}
		#endregion Vom Windows Form-Designer generierter Code
	}
}
