/*
 * Picture box whose image is loaded by name from the shared ResourceImageList.Default, optionally
 * with a transparency color, and which imitates a transparent background. When BackColor is
 * Transparent, OnPaint first copies the overlapping sibling controls into a bitmap and draws it as
 * a backdrop before the base paint. Tooltip handling matches the label: the tooltip is created
 * lazily and its text is applied on hover.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using utilUIDotNet.Util;
using CutilDotNet.Resource;

namespace utilUIDotNet.Controls
{
    [ToolboxItem(true)]
    public class ControlPictureBox : PictureBox
    {
        private ResourceImageList imageList;
        private string imgResourceName;
        private Color imgTransparenceColor;

        private ToolTip tooltip;
        private string tooltipText;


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

        [Browsable(true), Category("Design"), Description("Set Image by name of Resource")]
        public string ResourceImage
        {
            get { return this.imgResourceName; }
            set
            {
                this.imgResourceName = value;
                // An empty name keeps the current Image; nothing is cleared.
                if (!string.IsNullOrEmpty(value))
                {
                    this.Image = this.imageList.GetBitmap(value, this.imgTransparenceColor);
                }
            }
        }

        [Browsable(true), Category("Design"), Description("Draw the picture in the "
            + "Scale of the Image, can be clipped")]
        public Color TransparenceColor
        {
            get { return this.imgTransparenceColor; }
            set
            {
                this.imgTransparenceColor = value;
                // The image is reloaded only when both a resource name and a non-empty color are
                // set; setting the color back to Empty leaves the current bitmap in place.
                if (!(string.IsNullOrEmpty(this.imgResourceName)) && !(this.imgTransparenceColor.IsEmpty))
                {
                    this.Image = this.imageList.GetBitmap(this.imgResourceName, this.imgTransparenceColor);
                }
            }

        }

        private System.ComponentModel.IContainer components = null;

        public ControlPictureBox()
        {
            this.Font = utilUI.Fonts.DefaultFont;
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor
                | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
            // Must be assigned before ResourceImage or TransparenceColor are set, because both
            // setters call GetBitmap on it.
            this.imageList = utilUI.ResourceImageList.Default;
            this.imgResourceName = "";
            this.imgTransparenceColor = Color.Empty;
            this.tooltip = null;
            this.tooltipText = "";
            Disposed += ControlPictureBox_Disposed;
        }

        private void ControlPictureBox_Disposed(object? sender, EventArgs e)
        {
            if (tooltip is not null)
                tooltip.Dispose();
        }

        private void ControlPictureBox_MouseHover(object? sender, EventArgs e)
        {
            if (this.tooltip != null && this.tooltipText.Length > 0)
            {
                this.tooltip.SetToolTip(this, this.tooltipText);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if ((this.BackColor == Color.Transparent) && (this.Parent != null))
            {
                // The bitmap spans parent coordinates from the origin to this control's right and
                // bottom edges, so siblings can be drawn at their own Bounds. Example: at Left 10,
                // Top 20 with size 24x24 it is 34x44.
                using (Bitmap bmp = new Bitmap(this.Right, this.Bottom, e.Graphics))
                {
                    foreach (Control ctrl in this.Parent.Controls)
                    {
                        // Only siblings are copied; the parent's own background is not drawn into
                        // the bitmap.
                        if (ctrl != this)
                        {
                            if (ctrl.Visible && ctrl.Width > 0 && ctrl.Height > 0)
                            {
                                // Siblings that don't overlap this control would fall outside the
                                // visible area and are skipped.
                                if (ctrl.Bounds.IntersectsWith(this.Bounds))
                                {
                                    ctrl.DrawToBitmap(bmp, ctrl.Bounds);
                                }
                            }
                        }
                    }
                    // Shifting by -Left, -Top maps the parent point (10,20) to client point (0,0),
                    // so only the area behind this control shows.
                    e.Graphics.DrawImage(bmp, -this.Left, -this.Top);
                }
            }

            // Runs after the backdrop so the image is painted on top of it.
            base.OnPaint(e);
        }

        #region Overrides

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

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.Name = "UserControlButton";
            this.Size = new System.Drawing.Size(24, 24);
            this.MouseHover += new EventHandler(this.ControlPictureBox_MouseHover);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
