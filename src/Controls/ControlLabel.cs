/*
 * Paints a label itself instead of through the base Label. Depending on Style it draws either a
 * one-pixel line through the middle of the client area in the fore color, or the text via
 * TextRenderer. The text flags are built from two cached parts: the wrap part comes from WordWrap,
 * and the position part is rebuilt from TextAlign whenever it changes. OnPaint ORs both parts with
 * fixed flags. A tooltip is created lazily the first time a non-empty TooltipText is set, and its
 * text is attached to the control only on mouse hover.
 */
#nullable disable
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System;



namespace utilUIDotNet.Controls
{
    [ToolboxItem(true)]
    public class ControlLabel : Label
    {
        /// <summary>
        /// Stays null until TooltipText first gets a non-empty value; once created it is kept even
        /// if the text is later cleared.
        /// </summary>
        private ToolTip tooltip;
        private string tooltipText;
        private bool wordWrap;
        /// <summary>
        /// Wrap part of the drawing flags, either SingleLine or WordBreak | WordEllipsis; set by
        /// WordWrap and the constructor.
        /// </summary>
        private TextFormatFlags textFormatWrap;
        /// <summary>
        /// Alignment part of the drawing flags. It is recomputed only in
        /// ControlLabel_TextAlignChanged, so it stays Default (top-left) until TextAlign changes.
        /// </summary>
        private TextFormatFlags textFormatPosition;
        private ControlLabelStyle style;

        private System.ComponentModel.IContainer components = null;

        [Browsable(true), Category("Design"), Description("Tooltip Text")]
        public string TooltipText
        {
            get { return this.tooltipText; }
            set
            {
                this.tooltipText = value;
                if (this.tooltipText.Length > 0 && this.tooltip == null)
                {
                    this.tooltip = new ToolTip();
                }
            }
        }

        [Browsable(true), Category("Design"), Description("Wrap Text")]
        public new bool WordWrap
        {
            get { return this.wordWrap; }
            set
            {
                // Only the cached flags change and nothing is invalidated, so the new wrapping
                // appears on the next repaint.
                this.wordWrap = value;
                if (!this.wordWrap)
                    this.textFormatWrap = TextFormatFlags.SingleLine;
                else
                    this.textFormatWrap = TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis;

            }
        }


        /// <summary>
        /// If text or a Line is painted
        /// </summary>
        [Browsable(true), Category("Design"), Description("If text or a line is painted")]
        public ControlLabelStyle Style
        {
            get { return this.style; }
            set { this.style = value; }
        }
        public ControlLabel()
        {
            this.Font = utilUI.Fonts.DefaultFont;
            // UserPaint routes all drawing through the OnPaint override below; the buffering flags
            // make it draw into an off-screen buffer first.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer
                | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
            this.tooltip = null;
            this.tooltipText = "";
            this.style = ControlLabelStyle.Standard;
            this.wordWrap = true;
            this.textFormatWrap = TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis;
            this.textFormatPosition = TextFormatFlags.Default;
            this.Disposed += new EventHandler(this.ControlLabel_Disposed);
        }

        #region Events

        private void ControlLabel_Disposed(object? sender, EventArgs e)
        {
            if (this.tooltip != null)
            {
                this.tooltip.Dispose();
            }
        }

        private void ControlButton_MouseHover(object? sender, EventArgs e)
        {
            // The text is handed to the tooltip only when hovering, so a changed TooltipText takes
            // effect on the next hover.
            if ((this.tooltip != null) && this.tooltipText.Length > 0)
            {
                this.tooltip.SetToolTip(this, this.tooltipText);
            }
        }
        #endregion

        #region Override

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle b = this.ClientRectangle;

            if (this.style == ControlLabelStyle.HorizontalLine)
            {
                using (Pen p = new Pen(this.ForeColor))
                {
                    // Halving the height gives the y of the line: a 91x26 label draws from (0,13)
                    // to (91,13).
                    b.Height = b.Height / 2;
                    e.Graphics.DrawLine(p, new Point(0, b.Height), new Point(b.Width, b.Height));
                }
            }

            else if (this.style == ControlLabelStyle.VerticalLine)
            {
                using (Pen p = new Pen(this.ForeColor))
                {
                    // Same for the vertical line: a width of 91 gives x = 45 by integer division,
                    // drawn from top to bottom.
                    b.Width = b.Width / 2;
                    e.Graphics.DrawLine(p, new Point(b.Width, 0), new Point(b.Width, b.Height));
                }
            }
            else
            {
                e.Graphics.TextRenderingHint = utilUI.Fonts.TextRenderingHint;
                // NoPrefix draws '&' literally instead of turning it into a mnemonic underline.
                TextFormatFlags tff = this.textFormatPosition | this.textFormatWrap |
                    TextFormatFlags.PreserveGraphicsTranslateTransform | TextFormatFlags.NoPrefix;
                TextRenderer.DrawText(e.Graphics, this.Text, this.Font, b, this.ForeColor, this.BackColor, tff);
            }
        }

        /// <summary>
        /// Maps the nine TextAlign values onto one horizontal flag and one vertical flag. Left and
        /// top both map to Default, which is zero, so TopLeft yields Default, TopRight yields
        /// Right, and BottomCenter yields HorizontalCenter | Bottom.
        /// </summary>
        private void ControlLabel_TextAlignChanged(object? sender, EventArgs e)
        {
            if ((this.TextAlign == ContentAlignment.BottomCenter) ||
                (this.TextAlign == ContentAlignment.MiddleCenter) ||
                (this.TextAlign == ContentAlignment.TopCenter))
                this.textFormatPosition = TextFormatFlags.HorizontalCenter;
            else if ((this.TextAlign == ContentAlignment.BottomRight) ||
                (this.TextAlign == ContentAlignment.MiddleRight) ||
                (this.TextAlign == ContentAlignment.TopRight))
                this.textFormatPosition = TextFormatFlags.Right;
            else
                this.textFormatPosition = TextFormatFlags.Default;

            if ((this.TextAlign == ContentAlignment.MiddleCenter) ||
                (this.TextAlign == ContentAlignment.MiddleLeft) ||
                (this.TextAlign == ContentAlignment.MiddleRight))
                this.textFormatPosition |= TextFormatFlags.VerticalCenter;
            else if ((this.TextAlign == ContentAlignment.BottomCenter) ||
                (this.TextAlign == ContentAlignment.BottomLeft) ||
                (this.TextAlign == ContentAlignment.BottomRight))
                this.textFormatPosition |= TextFormatFlags.Bottom;
            else
                this.textFormatPosition |= TextFormatFlags.Default;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
                this.tooltip?.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the TextAlignChanged and MouseHover handlers, so alignment and tooltips only work
        /// once the constructor has called this.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "UserControlButton";
            this.Size = new System.Drawing.Size(91, 26);
            this.TextAlignChanged += new EventHandler(this.ControlLabel_TextAlignChanged);
            this.MouseHover += new EventHandler(this.ControlButton_MouseHover);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
