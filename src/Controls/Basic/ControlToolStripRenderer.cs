/*
 * Paints tool strips, menus and their drop-downs in one of two looks, chosen by ToolStripStyle:
 * SunkRound (cut-edged outlines with gradient fills) and RaisedSquare (3D borders from
 * ControlPaint). Each render override tests its item or strip and calls a private Draw helper,
 * which returns true only if it drew something; on false, the professional base renderer paints
 * that part instead. The colours come from one colour table, shared with the base class through
 * the constructor, which the StyleChanged handler refills from the current VisualStyle. Values of
 * ToolStripStyle other than the two named ones make every helper return false.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using utilUIDotNet.Util;

namespace utilUIDotNet.Controls.Basic
{
    /// <summary>
    /// Passing the colour table to the base constructor makes the inherited ColorTable property,
    /// read by all the Draw helpers, return this same instance, so colours written by the Set
    /// methods reach both custom and base painting.
    /// </summary>
    public class ControlToolStripRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// The same object the base renderer holds as ColorTable; the Set methods and
        /// ToolStripStyle write into it rather than into a copy.
        /// </summary>
        private ControlToolStripColorTable toolStripColorTable;
        /// <summary>
        /// The current style is stored in the colour table, not in the renderer, so every renderer
        /// sharing a table shares its style too.
        /// </summary>
        public ControlToolStripStyle ToolStripStyle
        {
            get { return toolStripColorTable.ToolStripStyle; }
            set
            {
                toolStripColorTable.ToolStripStyle = value;

                // RoundedEdges is a base-class setting, so the base parts that are still drawn
                // lose their rounded corners in this style. Switching back to another style does
                // not set it to true again.
                if (value == ControlToolStripStyle.RaisedSquare)
                {
                    RoundedEdges = false;
                }
            }
        }
        public ControlToolStripColorTable ToolStripColorTable { get { return toolStripColorTable; } }

        public ControlToolStripRenderer(ControlToolStripColorTable toolStripColorTable)
            : base(toolStripColorTable)
        {
            // Keeps the colour table in step with the application theme, starting with the current
            // one. The handler only writes colours into the table and invalidates nothing, so
            // strips show new colours on their next paint.
            utilUI.VisualStyle.StyleChanged += new VisualStyle.StyleChangedHandler(VisualStyle_StyleChanged);
            this.toolStripColorTable = toolStripColorTable;
            // Runs after the field is assigned, because the handler writes through
            // toolStripColorTable and needs it to be set.
            VisualStyle_StyleChanged(utilUI.VisualStyle.Current);
        }

        /// <summary>
        /// Copies three dark/light pairs from the style into the table: highlight, tool bar and
        /// docking bar colours.
        /// </summary>
        private void VisualStyle_StyleChanged(VisualStyle style)
        {
            SetHighlightColors(style.Get(VisualStyle.StyleKey.Highlight_GradientDark), style.Get(VisualStyle.StyleKey.Highlight_GradientLight));
            SetToolStripColors(style.Get(VisualStyle.StyleKey.ToolBar_GradientDark), style.Get(VisualStyle.StyleKey.ToolBar_GradientLight));
            SetDockingBarColors(style.Get(VisualStyle.StyleKey.Bar_GradientDark), style.Get(VisualStyle.StyleKey.Bar_GradientLight));
        }
        public void SetHighlightColors(Color dark, Color light)
        {
            toolStripColorTable.HighlightingColorDark = dark;
            toolStripColorTable.HighlightingColorLight = light;
        }
        public void SetToolStripColors(Color dark, Color light)
        {
            toolStripColorTable.ToolStripColorDark = dark;
            toolStripColorTable.ToolStripColorLight = light;
        }
        public void SetDockingBarColors(Color dark, Color light)
        {
            toolStripColorTable.DockingBarColorDark = dark;
            toolStripColorTable.DockingBarColorLight = light;
        }

        /// <summary>
        /// Enabled items get the custom background, and the hard cast assumes the item is a
        /// ToolStripButton. Disabled items, or a helper that returns false, go to the base painter.
        /// </summary>
        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            bool handled = false;
            if (e.Item != null && e.Item.Enabled)
            {
                ToolStripButton button = (ToolStripButton)e.Item;
                // Width and height are one less than the item so an outline drawn along the right
                // and bottom edges stays inside it; a 24x22 button gives the rectangle
                // (0,0,23,21).
                Rectangle bounds = new Rectangle(0, 0, button.Width - 1, button.Height - 1);
                // The button's Checked state is passed on, so a checked button keeps a pressed
                // look when the mouse is not over it.
                handled = DrawToolStripItem(e.Graphics, e.Item, bounds, button.Checked);
            }
            if (!handled)
            {
                base.OnRenderButtonBackground(e);
            }
        }
        /// <summary>
        /// Custom painting is used only while the split button is hovered or pressed; at rest the
        /// base painter draws it.
        /// </summary>
        protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
        {
            bool handled = false;
            if (e.Item != null && e.Item.Enabled)
            {
                if (e.Item.Selected || e.Item.Pressed)
                {
                    ToolStripSplitButton splitButton = (ToolStripSplitButton)e.Item;
                    Rectangle bounds = new Rectangle(0, 0, splitButton.Width - 1, splitButton.Height - 1);
                    // When only the main part is hovered or clicked, and the drop-down is not
                    // open, just ButtonBounds is boxed, one pixel shorter to match the item
                    // rectangle. When Pressed is true the whole item is boxed.
                    if (splitButton.Selected || splitButton.ButtonPressed)
                    {
                        if (!splitButton.Pressed)
                        {
                            bounds = splitButton.ButtonBounds;
                            bounds.Height -= 1;
                        }
                    }
                    
                    // Either the button part or the open drop-down gives the pressed look.
                    handled = DrawToolStripDropDownItem(e.Graphics, bounds, splitButton.Selected, splitButton.ButtonPressed || splitButton.Pressed);

                    // The arrow is drawn from here, in the drop-down part of the item, whatever
                    // the helper returned; the call runs through this class's OnRenderArrow
                    // override.
                    OnRenderArrow(new ToolStripArrowRenderEventArgs(e.Graphics, splitButton, splitButton.DropDownButtonBounds, SystemColors.ControlText, ArrowDirection.Down));
                }
            }
            if (!handled)
            {
                base.OnRenderSplitButtonBackground(e);
            }
        }
        /// <summary>
        /// For a hovered split button whose drop-down is closed, a second box is drawn under the
        /// arrow area first; base then always draws the arrow glyph itself on top.
        /// </summary>
        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            if (e.Item != null && e.Item is ToolStripSplitButton && e.Item.Enabled && e.Item.Selected && !e.Item.Pressed)
            {
                Rectangle bounds = e.ArrowRectangle;
                // One pixel left and one shorter lines this box up with the button box drawn from
                // ButtonBounds.
                bounds.X -= 1;
                bounds.Height -= 1;
                DrawToolStripDropDownItem(e.Graphics, bounds, e.Item.Selected, e.Item.Pressed);
            }
            base.OnRenderArrow(e);
        }

        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            bool handled = false;
            if (e.Item != null && e.Item.Enabled)
            {
                // Drop-down buttons at rest are left to the base painter, as split buttons are.
                if (e.Item.Selected || e.Item.Pressed)
                {
                    ToolStripDropDownButton dropDownButton = (ToolStripDropDownButton)e.Item;
                    Rectangle bounds = new Rectangle(0, 0, dropDownButton.Width - 1, dropDownButton.Height - 1);
                    handled = DrawToolStripDropDownItem(e.Graphics, bounds, dropDownButton.Selected, dropDownButton.Pressed);
                }
            }
            if (!handled)
            {
                base.OnRenderDropDownButtonBackground(e);
            }
        }
        /// <summary>
        /// Null or disabled items get no background from this override at all, because the fallback
        /// to base is inside the Enabled check.
        /// </summary>
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            bool handled = false;
            if (e.Item != null && e.Item.Enabled)
            {
                if (e.Item is ToolStripMenuItem)
                {
                    Rectangle bounds = Rectangle.Empty;
                    // Menu items inside a drop-down are drawn in their ContentRectangle; items on
                    // a strip itself use the full item size less one pixel.
                    if (e.Item.IsOnDropDown &&
                        (e.ToolStrip is MenuStrip || e.ToolStrip is ContextMenuStrip || e.ToolStrip is ToolStripDropDownMenu))
                    { bounds = e.Item.ContentRectangle; }
                    else { bounds = new Rectangle(0, 0, e.Item.Width - 1, e.Item.Height - 1); }
                    // Menu items pass false for isChecked, so a checked entry is framed by
                    // DrawItemCheckedBackground rather than by the pressed look.
                    handled = DrawToolStripItem(e.Graphics, e.Item, bounds, false);
                }
                if (!handled)
                {
                    base.OnRenderMenuItemBackground(e);
                }
            }
        }
        /// <summary>
        /// Only drop-downs get custom borders, and only in RaisedSquare. Other strips, and
        /// SunkRound, use the base border, which follows RoundedEdges.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            bool handled = false;
            if (e.ToolStrip is ToolStripDropDown || e.ToolStrip is ContextMenuStrip)
            {
                handled = DrawToolStripDropDownBorder(e.Graphics, e.AffectedBounds);
            }
            if (!handled)
            {
                base.OnRenderToolStripBorder(e);
            }
        }
        /// <summary>
        /// In SunkRound the base margin fill is replaced by one thin line to its right. In
        /// RaisedSquare the base renderer draws the margin.
        /// </summary>
        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
            bool handled = false;
            if (e.ToolStrip is ToolStripDropDown || e.ToolStrip is ContextMenuStrip)
            {
                handled = DrawToolStripDropDownImageMargin(e.Graphics, e.AffectedBounds);
            }
            if (!handled)
            {
                base.OnRenderImageMargin(e);
            }
        }
        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            // The image is drawn first, then the checked frame is drawn over it.
            base.OnRenderItemImage(e);
            Rectangle imageRect = e.ImageRectangle;
            DrawItemCheckedBackground(e.Graphics, e.Item, imageRect);
        }
        /// <summary>
        /// The check glyph from base is framed the same way as an image, so checked items look
        /// alike with or without an image.
        /// </summary>
        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            base.OnRenderItemCheck(e);
            DrawItemCheckedBackground(e.Graphics, e.Item, e.ImageRectangle);
        }
        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            bool handled = false;
            // Item.Bounds is copied and then trimmed by style, and the offset tells DrawSeparator
            // where along the line to start.
            if (e.ToolStrip != null && e.Item != null && e.Item.Visible)
            {
                Rectangle bounds = e.Item.Bounds;
                int offset = 0;
                if (ToolStripStyle == ControlToolStripStyle.SunkRound)
                {
                    if (!e.Vertical)
                    {
                        // A horizontal separator starts past the image column plus 22 pixels; with
                        // 16-pixel images the offset is 16 + 22 = 38.
                        offset = e.ToolStrip.ImageScalingSize.Width + (7 * 2 + 8);
                    }
                    else
                    {
                        // A vertical separator is inset by a quarter of its height at each end.
                        // Height 24 gives offset 6 and bounds height 18, so DrawSeparator draws 18
                        // - 6 = 12 pixels from y 6 to y 18.
                        offset = bounds.Height / 4;
                        bounds.Height -= offset;
                    }
                }
                else if (ToolStripStyle == ControlToolStripStyle.RaisedSquare)
                {
                    if (e.Vertical)
                    {
                        // Height 25 becomes 23, and DrawSeparator then draws 23 - 1 = 22 pixels
                        // starting at y 1.
                        bounds.Height -= 2;
                        offset = 1;
                    }
                    else
                    {
                        // With 16-pixel images and a width of 100, the width becomes 84 and the
                        // offset 8, so the line runs 76 pixels from Left + 8.
                        bounds.Width -= e.ToolStrip.ImageScalingSize.Width;
                        offset = e.ToolStrip.ImageScalingSize.Width / 2;
                    }
                }
                // The right-to-left flag makes a horizontal line be measured back from the right
                // edge.
                handled = DrawSeparator(e.Graphics, bounds, e.Vertical, e.Item.RightToLeft == RightToLeft.Yes, offset);
            }
            if (!handled)
            {
                base.OnRenderSeparator(e);
            }
        }
        protected override void OnRenderGrip(ToolStripGripRenderEventArgs e)
        {
            bool handled = false;
            if (e.ToolStrip != null && e.GripStyle == ToolStripGripStyle.Visible)
            {
                int offset = 0;
                // Only visible grips are handed to DrawGrip, with no offset.
                handled = DrawGrip(e.Graphics, e.GripBounds, e.GripDisplayStyle == ToolStripGripDisplayStyle.Vertical, offset);
            }
            if (!handled)
            {
                base.OnRenderGrip(e);
            }
        }
        /// <summary>
        /// Shared by buttons and menu items. It returns false for empty bounds, and in SunkRound
        /// for an item that is not hovered, pressed or checked, so base paints the idle background.
        /// </summary>
        private bool DrawToolStripItem(Graphics g, ToolStripItem item, Rectangle bounds, bool isChecked)
        {
            bool handled = false;
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                if (ToolStripStyle == ControlToolStripStyle.SunkRound)
                {
                    if (item.Selected || item.Pressed || isChecked)
                    {
                        // Hovering alone uses the selected colours. Pressed or checked switches
                        // the border to the pressed colour, and the fill to the pressed gradient
                        // if the item is also pressed or hovered.
                        Color borderColor = ColorTable.ButtonSelectedHighlightBorder;
                        Color gradientBegin = ColorTable.ButtonSelectedGradientBegin;
                        Color gradientEnd = ColorTable.ButtonSelectedGradientEnd;
                        if (item.Pressed || isChecked)
                        {
                            borderColor = ColorTable.ButtonPressedBorder;
                            if (item.Pressed || item.Selected)
                            {
                                gradientBegin = ColorTable.ButtonPressedGradientBegin;
                                gradientEnd = ColorTable.ButtonPressedGradientEnd;
                            }
                            else
                            {
                                // A checked item with no mouse on it gets a flat fill, since both
                                // gradient ends are the pressed start colour.
                                gradientBegin = gradientEnd = ColorTable.ButtonPressedGradientBegin;
                            }
                        }
                        using (Pen borderPen = new Pen(borderColor))
                        {
                            // The outer cut-edged outline goes first; after a one-pixel inset, the
                            // gradient fill and an inner outline in the end colour are drawn
                            // inside it.
                            utilUI.Draw.CutEdgedRect(g, borderPen, bounds, 2f, true);
                        }
                        bounds.Inflate(-1, -1);
                        using (Pen innerPen = new Pen(gradientEnd))
                        {
                            using (LinearGradientBrush fillBrush = HighlightBrush(bounds, gradientBegin, gradientEnd))
                            {
                                utilUI.Draw.CutEdgedFilledRect(g, innerPen, fillBrush, bounds, 2f, false);
                            }
                            utilUI.Draw.CutEdgedRect(g, innerPen, bounds, 1f, true);
                        }
                        handled = true;
                    }
                    
                }
                if (ToolStripStyle == ControlToolStripStyle.RaisedSquare)
                {
                    // In RaisedSquare the result is always true, even when nothing was drawn, so
                    // base never paints an idle background in this style.
                    if (item.IsOnDropDown) // draw the item normally
                    {
                        if (item.Selected)
                        {
                            ToolStripMenuItem menuItem = item as ToolStripMenuItem;

                            if (menuItem != null && menuItem.Checked)
                            {
                                // A checked, hovered drop-down entry leaves its leftmost 24 pixels
                                // unfilled, so the checked frame stays visible.
                                bounds.X += 24;
                                bounds.Width -= 24;
                            }

                            g.FillRectangle(SystemBrushes.Highlight, bounds);

                            // Text Color 
                            item.ForeColor = SystemColors.HighlightText;
                        }
                        else
                        {
                            // Text Color when not selected
                            item.ForeColor = SystemColors.ControlText;
                        }
                    }
                    else if (item.Pressed || isChecked)
                    {
                        // Pressed or checked items on a strip look sunken: inner shade on the top
                        // and left, outer shade on the bottom and right. Hovered items get the
                        // raised pair.
                        ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.SunkenInner, Border3DSide.Left | Border3DSide.Top);
                        ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.SunkenOuter, Border3DSide.Right | Border3DSide.Bottom);
                    }
                    else if (item.Selected)
                    {
                        ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner, Border3DSide.Left | Border3DSide.Top);
                        ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedOuter, Border3DSide.Right | Border3DSide.Bottom);
                    }
                    handled = true;
                }
            }
            return handled;
        }
        /// <summary>
        /// The same painting for drop-down and split button parts, driven by flags instead of an
        /// item. Callers call it only for hovered or pressed states, and it returns true for any
        /// non-empty bounds in either style.
        /// </summary>
        private bool DrawToolStripDropDownItem(Graphics g, Rectangle bounds, bool isSelected, bool isPressed)
        {
            bool handled = false;
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                if (ToolStripStyle == ControlToolStripStyle.SunkRound)
                {
                    Color borderColor = ColorTable.ButtonSelectedHighlightBorder;
                    Color innerColor = ColorTable.ButtonSelectedGradientEnd;
                    Color gradientBegin = ColorTable.ButtonSelectedGradientBegin;
                    Color gradientEnd = ColorTable.ButtonSelectedGradientEnd;
                    // Pressed makes both gradient ends the selected start colour, so an open
                    // drop-down gets a flat fill with the checked border colour.
                    if (isPressed)
                    {
                        borderColor = ColorTable.ButtonCheckedHighlightBorder;
                        innerColor = ColorTable.ButtonPressedGradientBegin;
                        gradientEnd = ColorTable.ButtonSelectedGradientBegin;
                    }
                    using (Pen roundPen = new Pen(borderColor))
                    {
                        utilUI.Draw.CutEdgedRect(g, roundPen, bounds, 2f, true);
                    }
                    bounds.Inflate(-1, -1);
                    using (Pen rPen = new Pen(innerColor))
                    {
                        using (LinearGradientBrush fillBrush = HighlightBrush(bounds, gradientBegin, gradientEnd))
                        {
                            // isPressed is passed as the last argument here, unlike in
                            // DrawToolStripItem, where false is always passed.
                            utilUI.Draw.CutEdgedFilledRect(g, rPen, fillBrush, bounds, 2f, isPressed);
                        }
                        utilUI.Draw.CutEdgedRect(g, rPen, bounds, 1f, true);
                    }
                    handled = true;
                }
                else if (ToolStripStyle == ControlToolStripStyle.RaisedSquare)
                {
                    if (isPressed)
                    {
                        ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.SunkenInner, Border3DSide.Left | Border3DSide.Top);
                        ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.SunkenOuter, Border3DSide.Right | Border3DSide.Bottom);
                    }
                    else if (isSelected)
                    {
                        ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner, Border3DSide.Left | Border3DSide.Top);
                        ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedOuter, Border3DSide.Right | Border3DSide.Bottom);
                    }
                    handled = true;
                }
            }
            return handled;
        }
        /// <summary>
        /// Returns true only in RaisedSquare, where a raised 3D frame replaces the base border.
        /// </summary>
        private bool DrawToolStripDropDownBorder(Graphics g, Rectangle bounds)
        {
            bool handled = false;
            if (bounds.Width > 0 && bounds.Height > 0 &&
                (ToolStripStyle == ControlToolStripStyle.RaisedSquare))
            {
                ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.Raised);
                handled = true;
            }
            return handled;
        }
        /// <summary>
        /// The line sits one pixel right of the margin and is inset 3 pixels at each end.
        /// </summary>
        private bool DrawToolStripDropDownImageMargin(Graphics g, Rectangle bounds)
        {
            bool handled = false;
            if (bounds.Width > 0 && bounds.Height > 0 &&
                (ToolStripStyle == ControlToolStripStyle.SunkRound))
            {
                using (Pen borderPen = new Pen(ColorTable.SeparatorLight))
                {
                    g.DrawLine(borderPen,
                        new Point(bounds.Right + 1, bounds.Top + 3), new Point(bounds.Right + 1, bounds.Height - 3));
                }
                handled = true;
            }
            return handled;
        }
        /// <summary>
        /// Checked and indeterminate menu items both get the frame; other items, hidden items and
        /// empty rectangles are skipped.
        /// </summary>
        private void DrawItemCheckedBackground(Graphics g, ToolStripItem item, Rectangle bounds)
        {
            if (bounds.Width > 0 && bounds.Height > 0 && item != null && item.Visible)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem != null && menuItem.CheckState != CheckState.Unchecked)
                {
                    if (ToolStripStyle == ControlToolStripStyle.SunkRound)
                    {
                        // The frame is grown by 2 pixels on each side so it surrounds the image or
                        // check mark rather than covering it.
                        bounds.Inflate(+2, +2);
                        using (Pen borderPen = new Pen(ColorTable.ButtonCheckedHighlight))
                        {
                            utilUI.Draw.CutEdgedRect(g, borderPen, bounds, 2f, true);
                        }
                    }
                    else if (ToolStripStyle == ControlToolStripStyle.RaisedSquare)
                    {
                        bounds.Inflate(+2, +2);
                        ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.SunkenOuter);
                    }
                }
            }
        }
        /// <summary>
        /// Public, so other painting code can draw a separator in the current style. Offset is the
        /// inset from the start of the line, and length is what remains of the bounds after it.
        /// </summary>
        public bool DrawSeparator(Graphics g, Rectangle bounds, bool isVertical, bool isRightToLeft, int offset)
        {
            bool handled = false;
            {
                if (bounds.Width > 0 && bounds.Height > 0)
                {
                    Pen pen = null;
                    const int shadow = 1;
                    int length = 0;
                    Point pt = Point.Empty;

                    if (isVertical)
                    {
                        length = bounds.Height - offset;
                        // A vertical line sits at the middle of the bounds' width, measured from
                        // zero rather than from bounds.X.
                        pt.X = bounds.Width / 2;
                        pt.Y = offset;
                    }
                    else
                    {
                        length = bounds.Width - offset;
                        // Right to left, the length becomes negative and the start is Right -
                        // offset, so the line is drawn leftwards.
                        if (isRightToLeft) { length *= -1; }
                        pt.X = isRightToLeft ? bounds.Right - offset : bounds.Left + offset;
                        pt.Y = bounds.Height / 2;
                    }
                    if (ToolStripStyle == ControlToolStripStyle.SunkRound)
                    {
                        if (isVertical)
                        {
                            using (pen = new Pen(ColorTable.ToolStripBorder))
                            {
                                g.DrawLine(pen, pt, new Point(pt.X, pt.Y + length));
                            }
                            // The second white line one pixel to the right gives the etched look.
                            pt.X += shadow;
                            using (pen = new Pen(Color.White))
                            {
                                g.DrawLine(pen, pt, new Point(pt.X, pt.Y + length));
                            }
                        }
                        else
                        {
                            using (pen = new Pen(ColorTable.SeparatorLight))
                            {
                                // Horizontal separators in SunkRound are a single dashed line in
                                // the separator colour.
                                pen.DashStyle = DashStyle.Dash;
                                g.DrawLine(pen, pt, new Point(pt.X + length, pt.Y));
                            }
                        }
                        handled = true;
                    }
                    else if (ToolStripStyle == ControlToolStripStyle.RaisedSquare)
                    {
                        if (isVertical)
                        {
                            // A 2-pixel-thick sunken frame is the RaisedSquare separator, oriented
                            // by isVertical.
                            Rectangle rect = new Rectangle(pt, new Size(2, length));
                            ControlPaint.DrawBorder3D(g, rect, Border3DStyle.SunkenOuter);
                        }
                        else
                        {
                            Rectangle rect = new Rectangle(pt, new Size(length, 2));
                            ControlPaint.DrawBorder3D(g, rect, Border3DStyle.SunkenOuter);
                        }
                        handled = true;
                    }
                }
            }
            return handled;
        }
        /// <summary>
        /// Only RaisedSquare draws a grip; offset is accepted but not read. The rectangle is cut by
        /// one pixel and then shrunk to a 3-pixel strip across the grip's narrow side.
        /// </summary>
        private bool DrawGrip(Graphics g, Rectangle bounds, bool isVertical, int offset)
        {
            bool handled = false;
            if (bounds.Width > 0 && bounds.Height > 0 &&
                (ToolStripStyle == ControlToolStripStyle.RaisedSquare))
            {
                bounds.Width -= 1;
                bounds.Height -= 1;
                if (isVertical) { bounds.Width = 3; }
                else { bounds.Height = 3; }
                ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner);
                handled = true;
            }
            return handled;
        }
        /// <summary>
        /// The caller owns the returned brush and must dispose it, as the callers here do with
        /// using. The blend mixes in 60% of the end colour at the top, all of it at the middle and
        /// 10% at the bottom, in a vertical gradient, so the band peaks in the middle.
        /// </summary>
        public LinearGradientBrush HighlightBrush(Rectangle rect, Color gradientBegin, Color gradientEnd)
        {
            Blend blend = new Blend(3);
            blend.Factors = new float[] { 0.6f, 1.0f, 0.1f };
            blend.Positions = new float[] { 0.0f, 0.5f, 1.0f };
            return utilUI.Brushes.CustomGradientBrush(rect, gradientBegin, gradientEnd, blend, LinearGradientMode.Vertical);
        }
    }
}
