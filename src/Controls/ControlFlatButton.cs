/*
 * Draws a flat, owner-painted button whose look depends on Style, State and CheckedState. Mouse
 * handlers move State between Normal, MouseOver and Clicked, and every change invalidates, so
 * OnPaint redraws background, image, text and border from those fields. Base Click and DoubleClick
 * handling is suppressed; the class raises its own Click only when a press that began inside ends
 * inside, after flipping CheckedState between Checked and Unchecked and leaving Off alone. In
 * AutoSize style, CalcAutoSize resizes the control whenever text, image, alignment, offset or
 * maximum width change. The other styles draw the image from a transparent copy made on the next
 * paint.
 */
using System;
using System.Timers;
using System.Resources;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using CutilDotNet.Translation;

using utilUI;

using utilUIDotNet.Forms;
using utilUIDotNet.Controls.Basic;

namespace utilUIDotNet.Controls
{
    [Description("Image Button Control"), ToolboxBitmap(typeof(Button))]
    public class ControlFlatButton : Control
    {
        /// <summary>
        /// Current interaction state; set by the mouse handlers and read by OnPaint.
        /// </summary>
        public enum States { Normal, MouseOver, Clicked }

        //--------------------------------------------------------------------------
        // Fields
        //-------------------------------------------------------------------------- 
        #region Fields
        bool mouseIsDown;        // Flag indicates that the mouse button is down

        // the state of the control
        States state;

        // checked state of control
        public enum CheckedStates { Off, Checked, Unchecked }
        /// <summary>
        /// Off means the button does not toggle; Checked and Unchecked swap on each click in
        /// OnMouseUp.
        /// </summary>
        CheckedStates checkedState;


        // Image to Display on the button 
        private Image image_;

        // resource name of image
        string imageResName_;

        // cached transparent bitmap of original image
        private Bitmap transparentBitmap_;

        // Color of image which is shown transparent
        Color transparentColor_;

        // Painting of first image
        private bool firstImagePaint_;

        // Text alignment in autosize style
        HorizontalAlignment textAlign_;
        /// <summary>
        /// Distance in pixels from the left or right edge, used by Left and Right text alignment;
        /// also added to the width in CalcAutoSize.
        /// </summary>
        int horizOffset_;

        public enum Styles { Standard, Border3D, AutoSize, ToolStripLike };

        Styles style_;

        /// <summary>
        /// Upper bound for the AutoSize width; 0 means no bound.
        /// </summary>
        int maximumWidth_;

        private FormToolTip tooltip;
        string tooltipText_;
        /// <summary>
        /// When true, CalcAutoSize sets the tooltip to the full Text whenever it had to cut the
        /// width to maximumWidth_, and clears it otherwise.
        /// </summary>
        bool tooltipByAutoSize_ = true;

        /// <summary>
        /// Gap between image and text: the DPI-scaled left default margin.
        /// </summary>
        int padding_;

        #endregion

        //--------------------------------------------------------------------------
        // Events
        //-------------------------------------------------------------------------- 
        #region Events

        public event EventHandler Click;

        #endregion

        //--------------------------------------------------------------------------
        // Properties
        //-------------------------------------------------------------------------- 
        #region Properties
        // set node state 
        public States State
        {
            // There is no getter. Assigning the current value does nothing; any other value
            // repaints.
            set
            {
                if (state != value)
                {
                    state = value;
                    Invalidate();
                }
            }
        }


        // set checked state of button
        public CheckedStates CheckedState { get { return checkedState; } set { if (checkedState != value) { checkedState = value; Invalidate(); } } }

        #region Style

        [Description("Maximal Width of Control when Style is AutoSize")]
        [Category("ControlFlatButton"), DefaultValue(0)]
        public int MaximumWidth
        {
            get { return maximumWidth_; }
            // Recomputes the size at once in AutoSize style; other styles ignore the value.
            set
            {
                maximumWidth_ = value;
                if (style_ == Styles.AutoSize) CalcAutoSize();
            }
        }

        [Description("Button style"), Category("ControlFlatButton"), DefaultValue(Styles.Standard)]
        public Styles Style
        {
            get { return style_; }
            set
            {
                style_ = value;
                firstImagePaint_ = true; // the image copy is made at the next paint
                if (style_ == Styles.AutoSize) CalcAutoSize();
            }
        }
        #endregion

        [Description("Image of button"), Category("ControlFlatButton")]
        public Image Image
        {
            get { return image_; }
            set
            {
                // Clearing the name keeps ImageResourceName empty for images not set through
                // SetImageResource.
                imageResName_ = "";
                SetImage(value);
            }
        }

        public void SetImageResource(string name, Color transparencyColor)
        {
            imageResName_ = name;
            // A null or empty name is stored but leaves the current image in place.
            if (!string.IsNullOrEmpty(name)) SetImage(ResourceImageList.GetBitmap(name, transparencyColor));
        }

        public string ImageResourceName { get { return imageResName_; } }

        [Description("Color of image which is shown transparent"), Category("ControlFlatButton")]
        public Color TransparentColor
        {
            get { return transparentColor_; }
            // Setting firstImagePaint_ makes the next paint rebuild the transparent copy with the
            // new color.
            set { transparentColor_ = value; firstImagePaint_ = true; Invalidate(); }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                // Only a real change resizes and repaints.
                if (!base.Text.Equals(value))
                {
                    base.Text = value;
                    if (style_ == Styles.AutoSize) CalcAutoSize();
                    Invalidate();
                }
            }
        }

        [Browsable(true), Category("Design"), Description("Tooltip Text")]
        public string TooltipText
        {
            get { return tooltipText_; }
            set
            {
                if (value != null)
                {
                    // The text is translated before it is stored. The FormToolTip is created the
                    // first time non-empty text arrives and is kept afterwards. Null becomes an
                    // empty string, which OnMouseHover treats as no tooltip.
                    tooltipText_ = TrtMsg.TranslateText(value);
                    if (tooltipText_.Length > 0 && tooltip == null)
                    {
                        tooltip = new FormToolTip();
                    }
                }
                else tooltipText_ = "";
            }
        }

        [Description("Text alignment"), Category("ControlFlatButton")]
        public HorizontalAlignment TextAlign
        {
            get { return textAlign_; }
            set
            {
                if (textAlign_ != value)
                {
                    textAlign_ = value;
                    if (style_ == Styles.AutoSize) CalcAutoSize();
                }
            }
        }

        public int TextHeight
        {
            get
            {
                int i_r = 0;
                using (Graphics graph = this.CreateGraphics())
                {
                    // Measures a single digit and rounds up by adding 0.9 before truncating: 14.2
                    // becomes 15, while 14.05 becomes 14. A new Graphics is created on each read.
                    i_r = (int)(graph.MeasureString("1", this.Font).Height + 0.9);
                }

                return i_r;
            }
        }

        private bool TooltipByAutoSize { get { return tooltipByAutoSize_; } set { tooltipByAutoSize_ = value; } }

        [Description("Horizontal offset for text"), Category("ControlFlatButton")]
        public int HorizontalOffset
        {
            get { return horizOffset_; }
            set
            {
                if (horizOffset_ != value)
                {
                    horizOffset_ = value;
                    if (style_ == Styles.AutoSize) CalcAutoSize();
                }
            }
        }

        public new Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                // WinForms rejects a transparent BackColor unless SupportsTransparentBackColor is
                // set, so the style must be enabled before the base setter runs. The style stays
                // on if an opaque color is set later.
                if (value == Color.Transparent)
                {
                    SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
                    UpdateStyles();
                }
                base.BackColor = value;
            }
        }
        #endregion

        //--------------------------------------------------------------------------
        // Construction 
        //-------------------------------------------------------------------------- 
        #region Construction
        /// <summary> This control is drawn by owner himself </summary>
        public ControlFlatButton()
        {
            // owner draw
            SetStyle(ControlStyles.UserPaint |
                    ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.DoubleBuffer |
                    ControlStyles.OptimizedDoubleBuffer, true);

            // Starts in the Normal state, not toggling (Off), with no image and centered text.
            mouseIsDown = false;
            state = States.Normal;

            checkedState = CheckedStates.Off;

            image_ = null;
            imageResName_ = "";

            transparentBitmap_ = null;
            transparentColor_ = Color.Empty;
            // Forces the transparent copy to be built on the first paint that has an image.
            firstImagePaint_ = true;

            textAlign_ = HorizontalAlignment.Center;
            horizOffset_ = 0;

            maximumWidth_ = 0;

            padding_ = DpiScale.ScaledValue(DefaultMargin.Left);



            tooltip = null;
            tooltipText_ = "";
            tooltipByAutoSize_ = true;
        }
        #endregion


        /// <summary> Change button image </summary>
        void SetImage(Image image)
        {
            image_ = image;
            firstImagePaint_ = true;
            // The cached copy is freed only when the image is cleared; otherwise firstImagePaint_
            // makes the next paint rebuild it.
            if (image == null && transparentBitmap_ != null) { transparentBitmap_.Dispose(); transparentBitmap_ = null; }
            if (style_ == Styles.AutoSize) CalcAutoSize();
            Invalidate();
        }

        void SetTransparentImage()
        {
            if (transparentBitmap_ != null) transparentBitmap_.Dispose();
            // Copying image_ keeps MakeTransparent from changing the caller's image. Color.Empty
            // means no color is made transparent.
            transparentBitmap_ = new Bitmap(image_);

            if (transparentColor_ != Color.Empty)
                transparentBitmap_.MakeTransparent(transparentColor_);
        }

        #region Event handlers

        /// <summary> Release memory </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (tooltip != null) tooltip.Dispose();
            if (transparentBitmap_ != null) transparentBitmap_.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Compares only red, green and blue, so colors that differ in alpha or in name count as
        /// equal.
        /// </summary>
        private bool EqualColors(Color color1, Color color2)
        {
            return (color1.R == color2.R && color1.G == color2.G && color1.B == color2.B);
        }

        /// <summary>draw all</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle aRect = new Rectangle(new Point(0, 0), Size);

            // draw background
            if (firstImagePaint_ && image_ != null)
            {
                // AutoSize draws image_ directly, so no copy is made for it; the flag is cleared
                // either way, so this runs once per change.
                if (style_ != Styles.AutoSize) SetTransparentImage();
                firstImagePaint_ = false;
            }

            if (style_ == Styles.ToolStripLike)
            {
                DrawToolStripBackground(e);
            }
            else
            {
                Color backgroundColor = this.BackColor;
                // && binds tighter than ||: hover or press darkens only Standard and AutoSize
                // buttons, while Checked darkens every style handled in this branch.
                if (state != States.Normal && (style_ == Styles.Standard || style_ == Styles.AutoSize) || checkedState == CheckedStates.Checked)
                {
                    // Each channel is scaled to 85% and rounded, so 200 becomes (int)170.5 = 170.
                    // The result is fully opaque.
                    backgroundColor = Color.FromArgb((int)(0.85 * backgroundColor.R + 0.5), (int)(0.85 * backgroundColor.G + 0.5), (int)(0.85 * backgroundColor.B + 0.5));
                }

                // A transparent background gets only a 1-pixel outline in the computed color
                // instead of a fill.
                if (BackColor != Color.Transparent)
                {
                    using (SolidBrush aBrush = new SolidBrush(backgroundColor))
                    {
                        e.Graphics.FillRectangle(aBrush, aRect);
                    }
                }
                else
                {
                    using (Pen pen = new Pen(backgroundColor))
                    {
                        e.Graphics.DrawRectangle(pen, new Rectangle(aRect.X, aRect.Y, aRect.Width - 1, aRect.Height - 1));
                    }
                }


                // Checked buttons get a dark gray outline, and so does every style except Border3D
                // in the designer, which makes their bounds visible.
                if (checkedState == CheckedStates.Checked || (DesignMode && style_ != Styles.Border3D))
                {
                    // draw filled color around
                    Rectangle rect = new Rectangle(aRect.Location, new Size(aRect.Width - 1, aRect.Height - 1));
                    using (Pen pen = new Pen(Color.FromArgb(96, 96, 96)))
                    {
                        e.Graphics.DrawRectangle(pen, rect);
                    }
                }
            }

            // draw image and text
            Color transparentTextColor = this.ForeColor;
            if (!this.Enabled)
            {
                // Disabled text keeps its color at half opacity (alpha 128).
                transparentTextColor = Color.FromArgb(128, transparentTextColor);
            }

            // Applies the shared Fonts rendering hint before any text is drawn.
            e.Graphics.TextRenderingHint = Fonts.TextRenderingHint;


            if (style_ != Styles.AutoSize)
            {
                if (transparentBitmap_ != null)
                {
                    if (!this.Enabled && style_ == Styles.ToolStripLike) // disable and tool like button
                    {
                        // Disabled ToolStripLike buttons get a grayed image; disabled buttons of
                        // the other styles draw the image normally.
                        ControlPaint.DrawImageDisabled(e.Graphics, transparentBitmap_, (Width - transparentBitmap_.Width) / 2, (Height - transparentBitmap_.Height) / 2, this.BackColor);
                    }
                    else
                    {
                        // Centering uses integer division, so with an odd amount of leftover space
                        // the extra pixel ends up to the right of and below the image.
                        e.Graphics.DrawImageUnscaled(transparentBitmap_, (Width - transparentBitmap_.Width) / 2, (Height - transparentBitmap_.Height) / 2);
                    }
                }

                // draw text
                if (!string.IsNullOrEmpty(Text) && style_ != Styles.ToolStripLike)
                {
                    SizeF size = e.Graphics.MeasureString(Text, Font);

                    using (SolidBrush brush = new SolidBrush(transparentTextColor))
                    {
                        if (TextAlign == HorizontalAlignment.Left)
                        {
                            e.Graphics.DrawString(Text, Font, brush, HorizontalOffset, (Height - size.Height) / 2);
                        }
                        else if (TextAlign == HorizontalAlignment.Center)
                        {
                            e.Graphics.DrawString(Text, Font, brush, (Width - size.Width) / 2, (Height - size.Height) / 2);
                        }
                        else if (TextAlign == HorizontalAlignment.Right)
                        {
                            // Right alignment keeps HorizontalOffset pixels clear of the right
                            // edge.
                            e.Graphics.DrawString(Text, Font, brush, Width - size.Width - HorizontalOffset, (Height - size.Height) / 2);
                        }
                    }
                }
            }
            else // AutoSize
            {
                // Left alignment starts at HorizontalOffset, or at a scaled 2 pixels when the
                // offset is 0.
                float left = HorizontalOffset;
                float width = 0;

                // For Center and Right, the whole image-plus-text block is measured first so it
                // can be placed as one unit. Text 40 wide, padding 4 and an image 16 wide give a
                // width of 60; centered in a 100-pixel button the block starts at 20, which puts
                // the image at 20 and the text at 40.
                if (TextAlign != HorizontalAlignment.Left)
                {
                    if (!string.IsNullOrEmpty(Text)) width = e.Graphics.MeasureString(Text, Font).Width;
                    if (Image != null)
                    {
                        if (width > 0) width += padding_;
                        width += Image.Width;
                    }

                    if (TextAlign == HorizontalAlignment.Center)
                    {
                        left = (Width - width) / 2;
                    }
                    else if (TextAlign == HorizontalAlignment.Right)
                    {
                        left = Width - width - HorizontalOffset;
                    }
                }
                else if (HorizontalOffset == 0) left += DpiScale.ScaledValue(2);

                // draw image
                if (Image != null)
                {
                    // The image is drawn at its own size and centered vertically; the text follows
                    // after padding_.
                    e.Graphics.DrawImageUnscaled(Image, (int)left, (Height - Image.Height) / 2);
                    left += Image.Width + padding_;
                }

                // draw text
                if (!string.IsNullOrEmpty(Text))
                {
                    float height = e.Graphics.MeasureString(Text, Font).Height;
                    using (SolidBrush brush = new SolidBrush(transparentTextColor))
                    {
                        e.Graphics.DrawString(Text, Font, brush, left, (Height - height) / 2);
                    }
                }

            }

            // draw border


            if ((state == States.MouseOver) || (DesignMode))
            {
                // The raised 3D border appears only for Border3D, on hover or in the designer.
                if (style_ == Styles.Border3D)
                {
                    ControlPaint.DrawBorder3D(e.Graphics, aRect, Border3DStyle.RaisedOuter);
                }
            }

            if (state == States.Clicked)
            {
                // Pressed AutoSize buttons get a thinner sunken border and other styles the full
                // sunken one. ToolStripLike gets none here; its pressed look comes from
                // DrawToolStripBackground.
                if (style_ == Styles.AutoSize)
                {
                    ControlPaint.DrawBorder3D(e.Graphics, aRect, Border3DStyle.SunkenInner);
                }
                else if (style_ != Styles.ToolStripLike)
                {
                    ControlPaint.DrawBorder3D(e.Graphics, aRect, Border3DStyle.Sunken);
                }
            }

        }

        /// <summary>
        /// Paints hover, pressed and checked backgrounds with the colors of the shared tool strip
        /// renderer. SunkRound draws a cut-edged border with a gradient fill, RaisedSquare draws 3D
        /// edges, and any other tool strip style paints nothing here. A Normal, unchecked button
        /// gets no background at all.
        /// </summary>
        void DrawToolStripBackground(PaintEventArgs e)
        {
            var colors = ControlToolStrip.SharedRenderer.ToolStripColorTable;

            bool hover = state != States.Normal;
            bool clicked = state == States.Clicked;

            if (hover || clicked || checkedState == CheckedStates.Checked)
            {
                // draw selection boundary
                Rectangle bounds = ClientRectangle;
                // Shrinking by one keeps outlines inside the client area; a control only 1 pixel
                // wide or high draws nothing.
                bounds.Width--;
                bounds.Height--;
                if (bounds.Width > 0 && bounds.Height > 0)
                {
                    if (colors.ToolStripStyle == ControlToolStripStyle.SunkRound && (hover || clicked || checkedState == CheckedStates.Checked))
                    {
                        Pen pen = null;
                        Color borderColor = colors.ButtonSelectedHighlightBorder;
                        Color beginColor = colors.ButtonSelectedGradientBegin;
                        Color endColor = colors.ButtonSelectedGradientEnd;
                        // A checked button that is neither hovered nor pressed gets a flat fill in
                        // the pressed begin color; hovering or pressing uses the pressed gradient.
                        if (clicked || checkedState == CheckedStates.Checked)
                        {
                            borderColor = colors.ButtonPressedBorder;
                            if (clicked || hover)
                            {
                                beginColor = colors.ButtonPressedGradientBegin;
                                endColor = colors.ButtonPressedGradientEnd;
                            }
                            else endColor = beginColor = colors.ButtonPressedGradientBegin;
                        }



                        using (pen = new Pen(borderColor))
                        {
                            Draw.CutEdgedRect(e.Graphics, pen, bounds, 2.0f, true);
                        }

                        // fill it
                        bounds.Inflate(-1, -1);
                        // The fill is inset one pixel inside the border, and an inner outline in
                        // the end color is drawn over the edge of the gradient.
                        using (pen = new Pen(endColor))
                        {
                            using (LinearGradientBrush brush = ControlToolStrip.SharedRenderer.HighlightBrush(bounds, beginColor, endColor))
                            {
                                Draw.CutEdgedFilledRect(e.Graphics, pen, brush, bounds, 2.0f, false);
                            }

                            // color should be inner color at upper button
                            Draw.CutEdgedRect(e.Graphics, pen, bounds, 1.0f, true);
                        }

                    }
                    else if (colors.ToolStripStyle == ControlToolStripStyle.RaisedSquare)
                    {
                        if (clicked || checkedState == CheckedStates.Checked)
                        {
                            // Pressed or checked buttons get sunken edges: inner on the left and
                            // top, outer on the right and bottom.
                            ControlPaint.DrawBorder3D(e.Graphics, bounds, Border3DStyle.SunkenInner, Border3DSide.Left | Border3DSide.Top);
                            ControlPaint.DrawBorder3D(e.Graphics, bounds, Border3DStyle.SunkenOuter, Border3DSide.Right | Border3DSide.Bottom);
                        }
                        else if (hover)
                        {
                            ControlPaint.DrawBorder3D(e.Graphics, bounds, Border3DStyle.RaisedInner, Border3DSide.Left | Border3DSide.Top);
                            ControlPaint.DrawBorder3D(e.Graphics, bounds, Border3DStyle.RaisedOuter, Border3DSide.Right | Border3DSide.Bottom);
                        }
                    }
                }
            }
        }

        // mouse leave
        protected override void OnMouseLeave(EventArgs e)
        {
            // Resets the press and the hover look, and hides a visible tooltip.
            mouseIsDown = false;
            if (this.Enabled)
            {
                this.State = States.Normal;
            }

            if (tooltip != null && tooltip.IsVisible) tooltip.Hide();
            base.OnMouseLeave(e);
        }

        // mouse enter
        protected override void OnMouseEnter(EventArgs e)
        {
            if (this.Enabled)
            {
                this.State = States.MouseOver;
            }
            base.OnMouseEnter(e);
        }


        // mouse up
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Uses the current cursor position rather than the event's location. Releasing outside
            // the client area raises nothing and also skips base.OnMouseUp.
            Point pt = this.PointToClient(MousePosition);
            if (ClientRectangle.Contains(pt))
            {
                var oldState = this.state;
                mouseIsDown = false;
                if (this.Enabled)
                {
                    this.State = States.MouseOver;
                }
                base.OnMouseUp(e);
                // oldState is Clicked only when the press started here and the pointer is still
                // over the button. OnMouseMove drops State to Normal outside the button and
                // restores Clicked on return while the mouse button is down.
                if (oldState == States.Clicked)
                {
                    // toggle check state manually because CheckedState does not change after clicking
                    if (checkedState == CheckedStates.Unchecked)
                    {
                        CheckedState = CheckedStates.Checked;
                    }
                    else if (checkedState == CheckedStates.Checked)
                    {
                        CheckedState = CheckedStates.Unchecked;
                    }
                    // send Click event    
                    if (Click != null) Click(this, new EventArgs());
                }
            }
        }

        // mouse down
        protected override void OnMouseDown(MouseEventArgs e)
        {
            mouseIsDown = true;
            if (this.Enabled)
            {
                this.State = States.Clicked;
            }
            base.OnMouseDown(e);
        }

        // mouse move
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.Enabled)
            {
                Rectangle aRect = new Rectangle(new Point(0, 0), this.Size);
                // Moving out while pressed shows Normal, and moving back in shows Clicked again,
                // which is the state OnMouseUp checks.
                if (!aRect.Contains(new Point(e.X, e.Y))) this.State = States.Normal;
                else if (mouseIsDown) this.State = States.Clicked;
            }
            base.OnMouseMove(e);
        }


        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
            if (tooltip != null && !string.IsNullOrEmpty(tooltipText_))
            {
                // With the custom FormToolTip, the text is shown at the cursor almost at once
                // after the hover event.
                tooltip.InitialDelay = 1;
                tooltip.SetToolTip(this, Control.MousePosition, tooltipText_, true);
            }
        }

        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        // suppress base onClick
        protected override void OnClick(EventArgs e) { }

        // suppress base onDoubleClick
        protected override void OnDoubleClick(EventArgs e) { }

        // on enabled changed
        protected override void OnEnabledChanged(EventArgs e)
        {
            // Disabling resets the look to Normal so a hover or press is not frozen on screen; the
            // mouse handlers leave State alone while disabled.
            if (!this.Enabled) this.State = States.Normal;
            base.OnEnabledChanged(e);
        }
        #endregion

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ControlFlatButton
            // 
            this.ResumeLayout(false);

        }


        /// <summary>
        /// Sets Width from the measured text and image so both fit, then clamps it to
        /// maximumWidth_. For Left alignment, with text 40 wide, an image 16 wide, padding 4,
        /// HorizontalOffset 0 and a scaled offset of 2, the image part is 16 + 4 + 2 = 22 and the
        /// width is 2 + 22 + 40 = 64. For Center the offset is the scaled 4, and HorizontalOffset
        /// is counted on both sides.
        /// </summary>
        private void CalcAutoSize()
        {
            // imagewidth, textwidth
            float i_imageWidth = 0;
            float i_width = 0;
            SizeF textSizeF = new SizeF(0, 0);
            int offset = 0;
            if (this.Text != null && this.Text.Length > 0)
            {
                // measure string
                using (Graphics aGraph = this.CreateGraphics())
                {
                    textSizeF = aGraph.MeasureString(this.Text, this.Font);
                }
            }

            if (Image != null)
            {
                i_imageWidth = Image.Width;
                if (this.Text != null && this.Text.Length > 0)
                {
                    // Padding is added only when there is text to separate from the image.
                    i_imageWidth += padding_;
                }
            }

            if (TextAlign != HorizontalAlignment.Center)
            {
                offset = DpiScale.ScaledValue(2);
                if (HorizontalOffset == 0) i_imageWidth += offset;
                i_width = offset + i_imageWidth + textSizeF.Width + HorizontalOffset;
            }
            else
            {
                offset = DpiScale.ScaledValue(4);
                if (HorizontalOffset == 0) i_imageWidth += offset;
                i_width = HorizontalOffset + i_imageWidth + textSizeF.Width + HorizontalOffset;
            }


            if (i_width > 0)
            {
                if (tooltipByAutoSize_)
                {
                    // Assigning TooltipText may create the tooltip; the full Text becomes the
                    // tooltip only when the width is cut.
                    if (i_width > maximumWidth_ && maximumWidth_ > 0) TooltipText = Text;
                    else TooltipText = "";
                }

                if (i_width > maximumWidth_ && maximumWidth_ > 0) i_width = maximumWidth_;
                // Right alignment keeps the right edge fixed: with Left 10 and Width 100 shrinking
                // to 64, Left moves to 46 and the edge stays at 110.
                if (textAlign_ == HorizontalAlignment.Right) Left = Left + Width - (int)i_width;
                Width = (int)i_width;
            }
        }

    }
}
