/*
 * Panel that can draw its own solid border in a chosen color. BorderStyle keeps the requested
 * style in a field. The value FixedColored turns the native border off and makes OnPaint draw a
 * one-pixel line around the whole control, provided BorderColor has been set to a non-empty color.
 * Every other value is cast to the WinForms BorderStyle and left to the base panel.
 */
#nullable disable
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace utilUIDotNet.Controls
{
    [ToolboxItem(true)]
    public class ControlPanel : Panel
    {
        private Color borderColor;
        private BorderStyle borderStyle;


        [Browsable(true), Category("Design"), Description("Set a different Color for the border")]
        public Color BorderColor
        {
            get { return this.borderColor; }
            set { this.borderColor = value; }
        }
        public new BorderStyle BorderStyle
        {
            get { return borderStyle; }
            set
            {
                this.borderStyle = value;
                // FixedColored has no WinForms counterpart, so the base gets None and the border
                // comes from OnPaint instead.
                if (value == BorderStyle.FixedColored)
                {
                    base.BorderStyle = System.Windows.Forms.BorderStyle.None;
                    return;
                }
                base.BorderStyle = (System.Windows.Forms.BorderStyle)value;
            }
        }

        private System.ComponentModel.IContainer components = null;

        public ControlPanel()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer
                | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();

            this.borderColor = Color.Empty;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
            // With the default Color.Empty nothing is drawn, even when FixedColored is selected.
            if ((this.borderColor != Color.Empty) && (this.BorderStyle == BorderStyle.FixedColored))
            {
                ControlPaint.DrawBorder(e.Graphics, rect, this.borderColor, ButtonBorderStyle.Solid);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Event-Overridens

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "UserControlButton";
            this.Size = new System.Drawing.Size(91, 26);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
