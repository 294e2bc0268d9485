using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace utilUIDotNet.Controls.Basic
{
    /// <summary>
    /// Tool strip painted by the renderer that tool strips, context menus and flat buttons share,
    /// with a tooltip text of its own.
    /// </summary>
    [ToolboxItem(true)]
    public class ControlToolStrip : ToolStrip
    {
        /// <summary>
        /// The shared renderer. It follows VisualStyle.StyleChanged.
        /// </summary>
        public static readonly ControlToolStripRenderer SharedRenderer = new ControlToolStripRenderer(new ControlToolStripColorTable());

        private ToolTip tooltip;
        private string tooltipText;

        public ControlToolStrip()
        {
            this.Font = utilUI.Fonts.DefaultFont;
            this.Renderer = SharedRenderer;
            this.tooltipText = "";
            this.MouseHover += new EventHandler(ControlToolStrip_MouseHover);
        }

        /// <summary>
        /// Registers with the container, so the strip is disposed along with it.
        /// </summary>
        public ControlToolStrip(IContainer container) : this()
        {
            container.Add(this);
        }

        [Browsable(true), Category("Design"), Description("Tooltip Text")]
        public string TooltipText
        {
            get { return this.tooltipText; }
            set
            {
                this.tooltipText = value ?? "";
                if (this.tooltipText.Length > 0 && this.tooltip == null)
                {
                    this.tooltip = new ToolTip();
                }
            }
        }

        private void ControlToolStrip_MouseHover(object sender, EventArgs e)
        {
            if (this.tooltip != null && this.tooltipText.Length > 0)
            {
                this.tooltip.SetToolTip(this, this.tooltipText);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.tooltip != null)
            {
                this.tooltip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
