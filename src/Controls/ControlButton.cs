/*
 * Extends the standard button with a click that handlers can cancel, an optional hover tooltip,
 * and a borderless flat style that draws its own pressed highlight. Every click goes through
 * OnClick, which asks OnButtonClick first and raises the normal Click only if the answer is true;
 * Enter key presses take the same path. In the FlatWithoutBorders style, the mouse handlers keep a
 * press counter that the Paint handler reads to draw a rounded gradient. The tooltip window is
 * created lazily and released in Dispose.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System;

using utilUIDotNet.Forms;
using utilUI;

namespace utilUIDotNet.Controls
{
    [ToolboxItem(true)]
    public partial class ControlButton : Button
    {
        /// <summary>
        /// Last value given to ButtonStyle; the mouse handlers track presses only when it is
        /// FlatWithoutBorders.
        /// </summary>
        private ButtonStyles ownStyles;
        /// <summary>
        /// Mouse downs minus mouse ups; the Paint handler draws the highlight while it is above
        /// zero, and MouseLeave sets it back to zero.
        /// </summary>
        private int mouseDown;

        private FormToolTip tooltip;
        private string tooltipText;

        /// <summary>
        /// Returning false stops the base Click from firing. With several subscribers, only the
        /// last one's return value counts, as with any multicast delegate.
        /// </summary>
        public delegate bool OnClickEventHandler();
        public event OnClickEventHandler OnButtonClick;

        [Browsable(true)]
        [Category("Design")]
        [Description("")]
        public string Label
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        /// <summary>
        /// Assigning a different image disposes the previous one, so a caller must not keep using
        /// an image after replacing it.
        /// </summary>
        public new Image Image
        {
            get { return base.Image; }
            set
            {
                if (base.Image != null && base.Image != value) { base.Image.Dispose(); }
                base.Image = value;
            }
        }

        public ButtonStyles ButtonStyle
        {
            get { return this.ownStyles; }
            set
            {
                this.ownStyles = value;

                // Zero border and transparent back, hover and pressed colours hide the platform's
                // own feedback, leaving only the highlight from the Paint handler.
                if (value == ButtonStyles.FlatWithoutBorders)
                {
                    base.FlatStyle = FlatStyle.Flat;
                    base.BackColor = Color.Transparent;
                    base.FlatAppearance.BorderSize = 0;
                    base.FlatAppearance.BorderColor = Color.White;
                    base.FlatAppearance.MouseOverBackColor = Color.Transparent;
                    base.FlatAppearance.MouseDownBackColor = Color.Transparent;
                }
                else
                {
                    // Other styles are cast straight to FlatStyle, so they rely on having the same
                    // numeric values as FlatStyle members.
                    base.FlatStyle = (FlatStyle)value;
                }
            }
        }

        [Browsable(true)]
        [Category("Design")]
        [Description("Tooltip Text")]
        public string TooltipText
        {
            get { return this.tooltipText; }
            set
            {
                this.tooltipText = value;
                // The tooltip is created on the first non-empty text and kept even if the text is
                // later cleared; MouseHover checks the text, so empty text shows nothing.
                if (this.tooltip == null && !string.IsNullOrEmpty(this.tooltipText)) { this.tooltip = new FormToolTip(); }
            }
        }

        public ControlButton() : base()
        {
            this.Font = Fonts.DefaultFont;
            InitializeComponent();
            // UserPaint lets OnPaint and the Paint handler draw over the base rendering.
            // ButtonStyle is then set through the property so its FlatStyle settings are applied.
            base.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.ButtonStyle = ButtonStyles.Standard;
            this.tooltip = null;
            this.tooltipText = "";
        }

        protected override void Dispose(bool disposing)
        {
            // The tooltip is disposed even when disposing is false.
            if (this.tooltip != null)
            {
                this.tooltip.Dispose();
                this.tooltip = null;
            }
            if (disposing && (this.components != null)) { this.components.Dispose(); }
            base.Dispose(disposing);
        }

        protected override void OnClick(EventArgs e)
        {
            bool emitEvent = true;
            // Example: a handler returning false on a form with unsaved input keeps Click from
            // ever being raised.
            if (this.OnButtonClick != null) { emitEvent = this.OnButtonClick(); }
            if (emitEvent) { base.OnClick(e); }
        }

        private void ControlButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.ownStyles == ButtonStyles.FlatWithoutBorders)
            {
                this.mouseDown++;
                Refresh();
            }
        }

        private void ControlButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.ownStyles == ButtonStyles.FlatWithoutBorders)
            {
                this.mouseDown--;
                Refresh();
            }
        }

        private void ControlButton_MouseLeave(object sender, System.EventArgs e)
        {
            if (this.tooltip != null && this.tooltip.IsVisible) { this.tooltip.Hide(); }
            if (this.ownStyles == ButtonStyles.FlatWithoutBorders)
            {
                this.mouseDown = 0;
                Refresh();
            }
        }

        private void ControlButton_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter is handled here alone, through OnClick so OnButtonClick can still cancel it.
            if (e.KeyChar.CompareTo('\r') == 0) { OnClick(e); }
        }

        private void ControlButton_MouseHover(object sender, System.EventArgs e)
        {
            if (this.tooltip != null && !string.IsNullOrEmpty(this.tooltipText))
            {
                // A delay of 1 makes the tooltip appear almost at once, at the current mouse
                // position.
                this.tooltip.InitialDelay = 1;
                this.tooltip.SetToolTip(this, MousePosition, this.tooltipText, true);
            }
        }

        private void ControlButton_Paint(object sender, PaintEventArgs e)
        {
            if (this.mouseDown > 0)
            {
                // Insets 2 pixels on each side: the default 91x26 size gives a rectangle at (2,2)
                // that is 87x22.
                Rectangle rect = new System.Drawing.Rectangle(2, 2, this.Size.Width - 4, this.Size.Height - 4);

                using (System.Drawing.Drawing2D.LinearGradientBrush brush = utilUI.Brushes.HighlightBrush(rect, Colors.Highlight.OnOver, Color.Transparent))
                {
                    Draw.RoundFilledRect(e.Graphics, Colors.Highlight.OnOver, brush, rect, 3, false);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            // Set before base.OnPaint so the base text drawing uses the shared rendering hint.
            pevent.Graphics.TextRenderingHint = Fonts.TextRenderingHint;
            base.OnPaint(pevent);
        }
    }
}
