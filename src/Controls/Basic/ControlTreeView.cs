using System;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using utilUIDotNet.Util;
using CutilDotNet.Resource;

namespace utilUIDotNet.Controls.Basic
{
    /// <summary>
    /// A customized TreeView Control. Alowing to set a Folderimage or highlight Items.
    /// HighlightItem - draws a transparent border while hovering above the Item
    /// FolderStyle - draws a Image of a folder before the Item
    /// </summary>
    public class ControlTreeView : MultiSelTreeView
    {
        // images used for drawing the nodes
        ResourceImageList resourceImageList;

        // index of the image for a collapsed node
        int imgIndexArrowClose;

        // index of the image for an expanded node
        int imgIndexArrowOpen;

        // index of the folder image
        int imgIndexFolder;

        // the node currently under the mouse
        TreeNode highlighted;

        // components of this control
        IContainer components;

        /// <summary>
        /// Get/Set if to highlight items
        /// </summary>
        [Browsable(true)]
        [DefaultValue(true)]
        [Category("Appearance")]
        [Description("If true items will be highlighted")]
        public bool HighlightItems { get; set; }

        /// <summary>
        /// Get/Set if the FolderImage should be drawn
        /// </summary>
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Appearance")]
        [Description("If true Folder Image will be shown before Text")]
        public bool FolderStyle { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ControlTreeView()
        {
            InitializeComponent();
            // This must follow InitializeComponent. It replaces the fixed Indent of 19 with the
            // DPI-scaled value and turns MultiSelect off, overriding the base class default of
            // true.
            Initialize();
        }

        /// <summary>
        /// Constructor where component can be added to container imidiately
        /// </summary>
        /// <param name="container">The container storing the element</param>
        public ControlTreeView(IContainer container)
        {
            // Registering with the container lets the container dispose this control together with
            // its other components.
            container.Add(this);

            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Create params.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // Composited painting double-buffers the whole window, which keeps the owner-drawn
                // rows from flickering while they are cleared and redrawn.
                createParams.ExStyle |= 0x02000000;    // WS_EX_COMPOSITED
                return createParams;
            }
        }

        /// <summary>
        /// Initialize all required values
        /// </summary>
        void Initialize()
        {
            DrawMode = TreeViewDrawMode.OwnerDrawAll;

            FolderStyle = false;
            HighlightItems = true;

            highlighted = null;

            Indent = utilUI.DpiScale.ScaledValue(19);

            Font = utilUI.Fonts.ActiveFontTitle;

            resourceImageList = utilUI.ResourceImageList.Default;

            // Initializes the images listSizes
            int w = utilUI.DpiScale.ScaledValue(16);            

            int h = utilUI.DpiScale.ScaledValue(16);            

            // OnDrawNode looks the images up by these indices. All three are 16x16 scaled by DPI,
            // for example 24x24 at 150%.
            imgIndexArrowClose = resourceImageList.AddResource("arrow_close", w, h, utilUI.Colors.TransparencyImage);
            imgIndexArrowOpen = resourceImageList.AddResource("arrow_open", w, h, utilUI.Colors.TransparencyImage);
            imgIndexFolder = resourceImageList.AddResource("mgr_folder_", w, h, utilUI.Colors.TransparencyImage);

            MultiSelect = false;
        }

        /// <summary>
        /// Custom drawing for given Node
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            int arrowOffset;

            // Nodes that are not displayed, such as children of a collapsed node, report empty
            // bounds and are skipped entirely.
            if (e.Node.Bounds.IsEmpty == false)
            {
                Indent = utilUI.DpiScale.ScaledValue(19);

                e.Graphics.TextRenderingHint = utilUI.Fonts.TextRenderingHint;

                var left = e.Node.Bounds.X;

                // The row spans from x=0 to the right edge, so the area under the arrow, checkbox
                // and image is cleared too, not only the label.
                var rect = new Rectangle(0, e.Node.Bounds.Y, e.Bounds.Right - Margin.Right, e.Node.Bounds.Height - 1);

                // clear background
                e.Graphics.FillRectangle(Brushes.White, rect);


                // adjust size for indent of Folder
                if (FolderStyle && resourceImageList != null && ImageList == null)
                {
                    // Without an ImageList the native layout reserves no image space before the
                    // label, so the text start moves right by the folder width to make room. With
                    // an ImageList that space already exists.
                    left += resourceImageList[imgIndexFolder].Size.Width;
                }

                rect.X = left;

                // draw Folder if in FolderStyle
                if (FolderStyle && resourceImageList != null)
                {
                    // From here rect.X steps left from the text start, placing the folder or
                    // image, then the checkbox, then the arrow. Example at 100% with FolderStyle,
                    // no ImageList and the label at 40: text at 56, folder at 40, checkbox at 22,
                    // arrow at 3.
                    rect.X -= resourceImageList[imgIndexFolder].Width;

                    e.Graphics.DrawImage(resourceImageList[imgIndexFolder], new Rectangle(rect.Location, resourceImageList[imgIndexFolder].Size));
                }
                else if (ImageList != null && ImageList.Images != null)
                {
                    rect.X -= ImageList.ImageSize.Width;

                    // An index outside the ImageList draws nothing, but the space is still
                    // reserved.
                    int imageIndex = e.Node.IsSelected ? e.Node.SelectedImageIndex : e.Node.ImageIndex;
                    if (imageIndex > -1 && imageIndex < ImageList.Images.Count)
                    {
                        e.Graphics.DrawImage(ImageList.Images[imageIndex], new Rectangle(rect.Location, ImageList.ImageSize));
                    }
                }


                // Indent for Checkboxes, if enabled
                if (CheckBoxes)
                {
                    rect.X -= utilUI.DpiScale.ScaledValue(18);

                    ControlPaint.DrawCheckBox(e.Graphics, new Rectangle(rect.Location, new Size(16, 16)), e.Node.Checked ? ButtonState.Checked : ButtonState.Normal);
                }


                // Indent for the "arrow", to expand/collapse Node, if Node is expandable
                if (e.Node.Nodes.Count > 0)
                {
                    // arrowOffset holds an image index, not a pixel offset.
                    arrowOffset = (e.Node.IsExpanded) ? imgIndexArrowOpen : imgIndexArrowClose;

                    rect.X -= Indent;

                    e.Graphics.DrawImage(resourceImageList[arrowOffset], new Rectangle(rect.Location, resourceImageList[arrowOffset].Size));
                }


                // adjust rect.X, because of indents introduced by Folder, Checkboxes and expand/collapse arrow
                // otherwise highlight purple box will start not at this point.
                rect.X = left + 1;
                // The highlight runs from just right of the label start to the right edge, leaving
                // the arrow, checkbox and image outside it. Example: label at 56 in a 200px row
                // gives X 57 and width 142.
                rect.Width = e.Bounds.Right - rect.X - 1;

                // first highlight text if selected
                if (e.Node.IsSelected || IsSelected(e.Node) == true)
                {
                    // Selection is checked before hover, so a selected node under the mouse keeps
                    // the selection look. e.Node.IsSelected covers single selection; IsSelected
                    // covers the collected nodes and only returns true with MultiSelect on.
                    using (LinearGradientBrush hBrush = utilUI.Brushes.HighlightBrush(rect, utilUI.Colors.Highlight.OnActive, Color.Transparent))
                    {
                        // The area is cleared first because the gradient fades to transparent, and
                        // otherwise earlier drawing of this row would show through.
                        e.Graphics.FillRectangle(Brushes.White, new Rectangle(rect.X, rect.Y, rect.Width -1 , rect.Height + 1));

                        utilUI.Draw.RoundFilledRect(e.Graphics, utilUI.Colors.Highlight.OnActive, hBrush, rect, 3, false);
                    }

                }
                // if not selected, check for hover
                else if (HighlightItems && e.Node == highlighted)
                {
                    using (LinearGradientBrush hBrush = utilUI.Brushes.HighlightBrush(rect, utilUI.Colors.Highlight.OnOver, Color.Transparent))
                    {
                        // Clear "original" rect to remove any previously drawn Text
                        e.Graphics.FillRectangle(Brushes.White, new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height + 1));

                        utilUI.Draw.RoundFilledRect(e.Graphics, utilUI.Colors.Highlight.OnOver, hBrush, rect, 3, false);
                    }

                }


                using (StringFormat tv = new StringFormat())
                {
                    // Adjust Rect for Text
                    rect.X += utilUI.DpiScale.ScaledValue( 2);
                    rect.Y += utilUI.DpiScale.ScaledValue( 1);

                    tv.LineAlignment = StringAlignment.Center;
                    // NoWrap keeps long node texts on one line, clipped at the right edge of rect.
                    tv.FormatFlags = StringFormatFlags.NoWrap;

                    using (SolidBrush sb = new SolidBrush(utilUI.Colors.DefaultTextColor))
                    {
                        // Draw Text
                        e.Graphics.DrawString(e.Node.Text, utilUI.Fonts.DefaultFont, sb, rect, tv);
                    }
                }
            }
        }

        private void ControlTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // In single-select mode a left click also sets the native SelectedNode, which
            // OnDrawNode uses to draw the selection.
            if (e.Button == MouseButtons.Left && !MultiSelect)
            {
                SelectedNode = e.Node;
            }
        }

        /// <summary>
        /// Remember the TreeNode the mouse hovers over.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlTreeView_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
            highlighted = e.Node;
        }

        /// <summary>
        /// Highlight/Unhighlight TreeNode on MouseOver while the mouse is moving.
        /// Redraw only two elements which are affected by mouse movement ( the item were the mouse just moved from and the item the mouse just moved to ).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlTreeView_MouseMove(object sender, MouseEventArgs e)
        {
            if (HighlightItems && Nodes.Count > 0)
            {

                // Save old highlighted Node
                TreeNode oldHighlighted = highlighted;

                // get current Item, even if it is selected
                TreeNode newHighlight = GetNodeAt(e.X, e.Y);

                // Only when the row under the mouse changes are the two affected rows invalidated,
                // full width, instead of the whole control. Null on either side means empty space.
                if (newHighlight != highlighted)
                {
                    highlighted = newHighlight;

                    // unhighlight ( repaint ) old Node
                    if (oldHighlighted != null)
                        Invalidate(new Rectangle(0, oldHighlighted.Bounds.Y, this.ClientRectangle.Width, oldHighlighted.Bounds.Height));

                    // highlight ( repaint ) new Node
                    if (newHighlight != null)
                        Invalidate(new Rectangle(0, newHighlight.Bounds.Y, this.ClientRectangle.Width, newHighlight.Bounds.Height));
                }

            }
        }

        /// <summary>
        /// Unhighlight any highlighted Node, if mouse leave the TreeView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlTreeView_MouseLeave(object sender, EventArgs e)
        {
            // Without this the last hovered row would stay highlighted after the mouse leaves the
            // control.
            if (HighlightItems)
            {
                // check for active highlighted instance
                if (highlighted != null)
                {
                    // save current highlighted for invalidation
                    TreeNode current = highlighted;

                    // remove highlight
                    highlighted = null;

                    // repaint last highlighted item
                    Invalidate(new Rectangle(0, current.Bounds.Y, this.ClientRectangle.Width, current.Bounds.Height));
                }
            }
        }


        /// <summary>
        /// Overrides Dispose()
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Intializes the components of this user control
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ControlTreeView
            // 
            this.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            this.Indent = 19;
            this.LineColor = System.Drawing.Color.Black;
            NodeMouseHover += new TreeNodeMouseHoverEventHandler(ControlTreeView_NodeMouseHover);
            NodeMouseClick += new TreeNodeMouseClickEventHandler(ControlTreeView_NodeMouseClick);
            this.MouseLeave += new EventHandler(ControlTreeView_MouseLeave);
            this.MouseMove += new MouseEventHandler(ControlTreeView_MouseMove);
            this.ResumeLayout(false);

        }
    }
}
