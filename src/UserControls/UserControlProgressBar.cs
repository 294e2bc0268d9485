/*
 * Clamps Progress into the range 0 to 1 and repaints at once; OnPaint then draws the filled share,
 * a border and the rounded percentage.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// The bar of FormProgress: Progress is the done fraction, 0 to 1, shown filled and as a
    /// percentage.
    /// </summary>
    [ToolboxItem(true)]
    public class UserControlProgressBar : UserControlBase
    {
        private double progress;

        public UserControlProgressBar()
        {
            // Repainting on resize recomputes the fill width from the new Width.
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        [DefaultValue(0.0)]
        public double Progress
        {
            get { return this.progress; }
            set
            {
                // 1.5 becomes 1 and -0.2 becomes 0.
                this.progress = Math.Max(0.0, Math.Min(1.0, value));
                // Refresh paints straight away instead of waiting for the message loop.
                this.Refresh();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // One pixel less, because DrawRectangle covers width + 1 pixels.
            Rectangle bounds = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
            // The fill stays inside the 1-pixel border: at Width 102 and progress 0.5 it is 50
            // pixels wide.
            Rectangle bar = new Rectangle(1, 1, (int)((this.Width - 2) * this.progress), this.Height - 2);
            if (bar.Width > 0)
            {
                using (Brush brush = utilUI.Brushes.HighlightBrush(bar, utilUI.Colors.Highlight.OnActive, SystemColors.Highlight))
                    e.Graphics.FillRectangle(brush, bar);
            }
            e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds);
            e.Graphics.TextRenderingHint = utilUI.Fonts.TextRenderingHint;
            // Math.Round rounds halves to even, so 0.456 shows "46 %" and 0.125 shows "12 %".
            TextRenderer.DrawText(e.Graphics, ((int)Math.Round(this.progress * 100)) + " %", this.Font, bounds,
                this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
