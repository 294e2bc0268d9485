/*
 * Renders one data item of a parent element as a WinForms control and routes user input on it back
 * to that item and element. Data is bound through SetItemData into a shared UpdateControlArgs.
 * Update queues the control on the parent's update list, and InternalUpdateControl later copies
 * the data's location and size onto the control. It then rebuilds the background bitmap, the
 * inline text edit box and the vertical and horizontal splitter child controls, each only when
 * per-item version numbers or change flags show a difference. Paint draws the data's text and
 * image items with selection and highlight overlays. Mouse, key and drag input is hit-tested
 * against image items first, then text items, then the whole item, and passed to virtual hooks or
 * to the parent through Callback with one of the nested argument classes.
 */
using CutilDotNet;
using CutilDotNet.Util;
using CutilDotNet.Resource;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using utilUIDotNet.Controls.Basic;
using utilUIDotNet.Util;

namespace utilUIDotNet.UserControls
{
   /// <summary>
   /// Hidden from the designer toolbox. When ItemData is set, the geometry properties below read
   /// from it and write through to it, so the data object is the reference for position and size.
   /// The public static counters add up, over all instances, how often each part was created or
   /// rebuilt.
   /// </summary>
   [ToolboxItem(false)]
    public class UserControlElementItem : UserControlBase
    {
        /// <summary>
        /// Incremented once at the end of each constructor call; nothing in this class decrements
        /// it, so it counts creations, not live instances.
        /// </summary>
        public static int CreatedCount = 0;
        /// <summary>
        /// Incremented in UpdateText only when a static (non-editing) text item is refreshed
        /// because the data object or that item's Version changed.
        /// </summary>
        public static int TextItemUpdateCount = 0;
        public static int ImageItemUpdateCount = 0;
        /// <summary>
        /// Incremented in UpdateVSplitter each time a vertical splitter control is repositioned
        /// from its data item.
        /// </summary>
        public static int VSpliterItemUpdateCount = 0;
        /// <summary>
        /// Incremented in UpdateHSplitter each time a horizontal splitter control is applied from
        /// its data item.
        /// </summary>
        public static int HSpliterItemUpdateCount = 0;
        /// <summary>
        /// Counts bitmap replacements caused by a size or style change; the very first bitmap
        /// created for a control is not counted.
        /// </summary>
        public static int BackgroundItemUpdateCount = 0;

        /// <summary>
        /// Created in the constructor and never replaced. It holds the bound data object and the
        /// pending flags (data changed, size changed) that UpdateControl reads.
        /// </summary>
        private UpdateControlArgs updateControlArgs;
        /// <summary>
        /// True from the moment Update queues this control on the parent's UpdateItemList until
        /// InternalUpdateControl has run, so repeated Update calls queue it once.
        /// </summary>
        private bool updating;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Null until SetItemData has been given a non-null item, which is why almost every member
        /// below tests it before use.
        /// </summary>
        public UserControlElementItemData ItemData
        {
            get
            {
                if (updateControlArgs != null)
                {
                    return updateControlArgs.ItemData;
                }
                return null;
            }
        }

        internal bool IsFree { get => isFree; set => isFree = value; }

        /// <summary>
        /// When data is bound, the getter reports the data's X and not the control's current
        /// position; the control only catches up in InternalUpdateControl. Example: data at (10,20)
        /// and control still at (0,0): Left returns 10. The setter writes both.
        /// </summary>
        public int Left
        {
            get
            {
                if (ItemData != null)
                {
                    return ItemData.Location.X;
                }
                else
                {
                    return base.Left;
                }
            }
            set
            {
                if (ItemData != null)
                { ItemData.Location = new Point(value, ItemData.Location.Y); }
                base.Left = value;
            }
        }
        /// <summary>
        /// Same scheme as Left for the Y coordinate; the setter keeps the X part of
        /// ItemData.Location unchanged.
        /// </summary>
        public int Top
        {
            get
            {
                if (ItemData != null)
                {
                    return ItemData.Location.Y;
                }
                else
                {
                    return base.Top;
                }
            }
            set
            {
                if (ItemData != null)
                { ItemData.Location = new Point(ItemData.Location.X, value); }
                base.Top = value;
            }
        }
        /// <summary>
        /// Reads ItemData.Size.Width when bound. UpdateVSplitter uses this value for the splitter
        /// range, so the range follows the data width even before the control itself is resized.
        /// </summary>
        public int Width
        {
            get
            {
                if (ItemData != null)
                {
                    return ItemData.Size.Width;
                }
                else
                {
                    return base.Width;
                }
            }
            set
            {
                if (ItemData != null)
                { ItemData.Size = new Size(value, ItemData.Size.Height); }
                base.Width = value;
            }
        }
        /// <summary>
        /// Same scheme as Width for the height; the setter keeps the data's width.
        /// </summary>
        public int Height
        {
            get
            {
                if (ItemData != null)
                {
                    return ItemData.Size.Height;
                }
                else
                {
                    return base.Height;
                }
            }
            set
            {
                if (ItemData != null)
                { ItemData.Size = new Size(ItemData.Size.Width, value); }
                base.Height = value;
            }
        }
        /// <summary>
        /// Declared with new, so code that holds this object typed as a plain Control reads and
        /// writes the base position, bypassing ItemData.
        /// </summary>
        public new Point Location
        {
            get
            {
                if (ItemData != null)
                {
                    return ItemData.Location;
                }
                else
                {
                    return base.Location;
                }
            }
            set
            {
                if (ItemData != null)
                { ItemData.Location = value; }
                base.Location = value;
            }
        }

        /// <summary>
        /// Declared with new like Location; through a Control reference the base size is used and
        /// ItemData is not updated.
        /// </summary>
        public new Size Size
        {
            get
            {
                if (ItemData != null)
                {
                    return ItemData.Size;
                }
                else
                {
                    return base.Size;
                }
            }
            set
            {
                if (ItemData != null)
                { ItemData.Size = value; }
                base.Size = value;
            }
        }

        /// <summary>
        /// Re-exposed as internal through new; reads and writes the base property directly, without
        /// any data binding. OnIdle and OnLostFocus test it.
        /// </summary>
        new internal bool Visible { get => base.Visible; set => base.Visible = value; }
        /// <summary>
        /// Returns 0 when no data is bound.
        /// </summary>
        public uint DataHandle
        {
            get
            {
                if (ItemData != null)
                {
                    return ItemData.DataHandle;
                }
                return 0;
            }
        }

        /// <summary>
        /// There is at most one edit box, so its text is returned whatever index is passed; null
        /// when no edit is open.
        /// </summary>
        public string GetTextBoxString(int index)
        {
            if (controlTextBoxEdit != null)
            {
                return controlTextBoxEdit.Text;
            }
            return null;
        }

        /// <summary>
        /// Style last painted into the background bitmap. It starts at Undefinded, so the first
        /// update with any other style counts as a style change and builds the bitmap.
        /// </summary>
        private UserControlElementItemData.BackgroundStyle background;
        /// <summary>
        /// The single inline edit box, or null. Its Tag holds the TextItem being edited, which the
        /// key and focus handlers read back.
        /// </summary>
        private ControlTextBox controlTextBoxEdit;
        /// <summary>
        /// Parallel to ItemData's text items by index; each entry is the Version seen on the last
        /// processed update. New entries are padded with 0.
        /// </summary>
        private List<int> textItemVersionList;
        /// <summary>
        /// Parallel to the vertical splitter items by index, holding the last applied Version of
        /// each.
        /// </summary>
        private List<int> vSplitterItemVersionList;
        /// <summary>
        /// Parallel to the horizontal splitter items by index, holding the last applied Version of
        /// each.
        /// </summary>
        private List<int> hSplitterItemVersionList;
        /// <summary>
        /// Child splitter controls matched to data items by index. The list only grows; surplus
        /// controls are hidden, not removed.
        /// </summary>
        private List<UserControlElementItemVSplitter> vSplitterList;
        private List<UserControlElementItemHSplitter> hSplitterList;


        public UserControlElementItem()
        {
            // Activate double buffering
            SetStyle(ControlStyles.UserPaint, true);
            // AllPaintingInWmPaint skips the separate erase-background step, so background image
            // and text are drawn in one buffered pass.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            // Initialize Draw variables
            InitializeComponent();
            // Created after InitializeComponent and kept for the life of the control; ItemData
            // stays null until SetItemData is called.
            updateControlArgs = new UpdateControlArgs();
            updating = false;

            selected = false;
            isDblClicked = false;
            controlTextBoxEdit = null;
            textItemVersionList = new List<int>();
            vSplitterItemVersionList = new List<int>();
            vSplitterList = new List<UserControlElementItemVSplitter>();
            hSplitterItemVersionList = new List<int>();
            hSplitterList = new List<UserControlElementItemHSplitter>();
            // Transparent so areas not covered by the background bitmap show the parent.
            this.BackColor = Color.Transparent;
            background = UserControlElementItemData.BackgroundStyle.Undefinded;
            enabled = true;
            lastItem = null;
            // 0 means the vertical splitter limit has not been computed; MaxVerticalMovement only
            // recomputes when it finds 0.
            maxVerticalMovement = 0;
            mouseDownPos = Point.Empty;
            draggedOver = false;
            isTextItemOnItemEventEnabled = true;
            CreatedCount++;
        }

        /// <summary>
        /// Removes and disposes the edit box and frees the background bitmap. The splitter controls
        /// sit in Controls and are disposed by the base Control.Dispose with the other children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DestroyEditingTextBox(true);
                if (bitmapBackground != null) { bitmapBackground.Dispose(); }
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The backing field is overwritten from ItemData.Enabled at the end of every full
        /// UpdateControl pass, so a value set here lasts only until the next rebuild.
        /// </summary>
        public bool EnabledControl
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        #region UpdateControl

        /// <summary>
        /// Set the local vars and draw routines
        /// </summary>
        private int maxVerticalMovement;
        /// <summary>
        /// Computes the lowest content edge, used as the lower limit for dragging horizontal
        /// splitters, and caches it in maxVerticalMovement. With text items it is the deepest text
        /// bottom plus 2; without text but with splitters it is the deepest child control bottom.
        /// </summary>
        private void MaxVerticalMovement()
        {
            int height = 0;
            int bottom = 0;
            int h = 0;
            // A nonzero value is treated as cached. Callers force a recompute by first setting it
            // to 0, as UpdateControl does when data or item counts change.
            if (maxVerticalMovement != 0)
            {
                return;
            }
            if (ItemData != null && ItemData.TextCount > 0)
            {
                // Two pixels of padding below the lowest text. The splitter branch adds none.
                h = 2;
                for (int i = 0; i < ItemData.TextCount; i++)
                {
                    UserControlElementItemData.TextItem textItem = ItemData.GetTextItem(i);
                    SizeF sizeString;
                    // A Graphics is created and disposed for each text item so MeasureString uses
                    // this control's device settings.
                    using (var g = this.CreateGraphics())
                    {

                        try
                        {
                            sizeString = g.MeasureString(textItem.Text, textItem.Font);
                            height = sizeString.ToSize().Height;

                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.Log(e);
                            // Fallback height when measuring throws, so the bottom is still pushed
                            // below the item's Top instead of ignoring it.
                            height = 100;
                        }
                        // Keeps the maximum over all items. Example: items at Top 0 and Top 18,
                        // each measuring 16 high, give bottoms 16 and 34; bottom is 34 and the
                        // cached limit becomes 34 + 2 = 36.
                        if (bottom < textItem.Top + height)
                        {
                            bottom = textItem.Top + height;
                        }
                    }
                }
            }
            else if (hSplitterList != null && hSplitterList.Count > 0)
            {
                // Starts from the control height minus the first splitter's height, then extends
                // to the bottom of any child control, which includes the splitters themselves and
                // an open edit box. Example: height 60, splitter height 4 gives 56; a splitter at
                // Top 56 ends at 60 and raises it to 60.
                bottom = this.Size.Height - hSplitterList[0].Height;
                foreach (Control control in this.Controls)
                {
                    if (bottom < control.Bottom)
                    {
                        bottom = control.Bottom;
                    }
                }
            }
            // When neither branch ran, the result is 0, so the cache stays unset and the next call
            // computes again.
            if (maxVerticalMovement != bottom + h)
            {
                maxVerticalMovement = bottom + h;
            }
        }

        /// <summary>
        /// Solid fill of the client area into the cached bitmap. The caller has sized the bitmap to
        /// the client rectangle, at least 1×1.
        /// </summary>
        private void UpdateBackground(Color color)
        {
            using (Graphics graphics = Graphics.FromImage(bitmapBackground))
            {
                using (SolidBrush backBrush = new SolidBrush(color))
                {
                    graphics.FillRectangle(backBrush, this.ClientRectangle);
                }
            }
        }
        /// <summary>
        /// Gradient fill from top color to bottom color; skipped when the client area has no width
        /// or height.
        /// </summary>
        private void UpdateBackground(Color colorTop, Color colorBottom)
        {
            int width = this.ClientRectangle.Width;
            int height = this.ClientRectangle.Height;
            if (height > 0 && width > 0)
            {
                Rectangle rect = new Rectangle(0, 0, width, height);
                using (Graphics graphics = Graphics.FromImage(bitmapBackground))
                {
                    using (LinearGradientBrush bgBrush = utilUI.Brushes.BackgroundBrush(rect, colorTop, colorBottom))
                    {
                        graphics.FillRectangle(bgBrush, rect);
                    }
                }
            }
        }
        /// <summary>
        /// True when the size or style changed, or, failing both, when the parent element reports
        /// UpdateStyle. Requires ItemData to be set, since its ParentElement is read. Virtual so
        /// subclasses can force or suppress background rebuilds.
        /// </summary>
        protected virtual bool NeedBackgroundUpdate(bool sizeChanged, bool backgroundChanged)
        {
            bool update = sizeChanged | backgroundChanged;
            if (!update)
            {
                UserControlElement element = ItemData.ParentElement;
                if (element != null)
                {
                    update = element.UpdateStyle;
                }
            }
            return update;
        }

        /// <summary>
        /// Rebuilds the background bitmap for the current style and assigns it as BackgroundImage;
        /// does nothing when NeedBackgroundUpdate says no.
        /// </summary>
        private void UpdateBackground(UserControlElementItemData itemData, bool sizeChanged, bool backgroundChanged)
        {
            if (NeedBackgroundUpdate(sizeChanged, backgroundChanged))
            {
                background = itemData.Background;
                Color colorTop;
                Color colorBottom;
                int width = this.ClientRectangle.Width;
                int height = this.ClientRectangle.Height;
                // Bitmap needs positive dimensions, so a zero or negative client size is clamped
                // to 1.
                if (width <= 0) { width = 1; }
                if (height <= 0) { height = 1; }
                if (bitmapBackground == null)
                {
                    bitmapBackground = new Bitmap(width, height);
                }
                else if ((bitmapBackground.Width != width || bitmapBackground.Height != height) | backgroundChanged)
                {
                    // A size mismatch or a style change replaces the bitmap; otherwise the same
                    // bitmap is painted over in place. Example: client 150×20 with an existing
                    // 150×24 bitmap gives a new 150×20 bitmap.
                    bitmapBackground.Dispose();
                    bitmapBackground = new Bitmap(width, height);
                    BackgroundItemUpdateCount++;
                }
                // Undefinded has no case, so for that style the bitmap is left as it was created
                // or last painted.
                switch (itemData.Background)
                {
                    case UserControlElementItemData.BackgroundStyle.ActiveSection:
                        colorTop = System.Drawing.SystemColors.ActiveBorder;
                        colorBottom = Color.FromArgb(255, 255, 255);
                        UpdateBackground(colorTop, colorBottom);
                        break;
                    case UserControlElementItemData.BackgroundStyle.Default:
                        UpdateBackground(GetBackColorDefault());
                        break;
                    case UserControlElementItemData.BackgroundStyle.ActiveItem:
                        UpdateBackground(GetBackColorActiveItem());
                        break;
                    case UserControlElementItemData.BackgroundStyle.InActiveItem:
                        UpdateBackground(GetBackColorInActiveItem());
                        break;
                    case UserControlElementItemData.BackgroundStyle.VisualManager:
                        UpdateBackground(GetBackColorVisualManagerTop(), GetBackColorVisualManagerBottom());
                        break;
                }
                // Assigned after painting so the control shows the freshly painted bitmap.
                this.BackgroundImage = bitmapBackground;
            }
        }

        /// <summary>
        /// Uses the parent's back color, so an item with the Default style blends into its
        /// container; white when there is no parent yet.
        /// </summary>
        protected virtual Color GetBackColorDefault()
        {
            if (Parent == null)
            {
                return Color.White;
            }
            return Parent.BackColor;
        }

        /// <summary>
        /// Overridable color source for the ActiveItem style, read from the shared utilUI colors.
        /// </summary>
        protected virtual Color GetBackColorActiveItem()
        {
            return utilUI.Colors.ActiveManagerBackground;
        }

        /// <summary>
        /// Overridable color source for the InActiveItem style.
        /// </summary>
        protected virtual Color GetBackColorInActiveItem()
        {
            return utilUI.Colors.InActiveManagerBackground;
        }

        /// <summary>
        /// Top color of the VisualManager gradient; the next method supplies the bottom color.
        /// </summary>
        protected virtual Color GetBackColorVisualManagerTop()
        {
            return utilUI.VisualStyle.Get(Util.VisualStyle.StyleKey.TaskGroup_Caption_Gradient1);
        }

        protected virtual Color GetBackColorVisualManagerBottom()
        {
            return utilUI.VisualStyle.Get(Util.VisualStyle.StyleKey.TaskGroup_Caption_Gradient2);
        }
        /// <summary>
        /// Fills a rounded rectangle (radius 3) with a gradient from color at the given alpha
        /// (0–255) to transparent. Selection uses alpha 75 and highlight 40, so a selected row
        /// looks stronger than a hovered one.
        /// </summary>
        public void DrawGradientBrush(Graphics graphics, Rectangle rect, Color color, int alpha)
        {
            int radius = 3;
            Color highlight = Color.FromArgb(alpha, color);
            using (LinearGradientBrush currBrush = utilUI.Brushes.HighlightBrush(rect, highlight, Color.Transparent))
            {
                utilUI.Draw.RoundFilledRect(graphics, highlight, currBrush, rect, radius, false);
            }
        }

        /// <summary>
        /// True when the number of text items differs from the version list, or any item's Version
        /// differs from the stored one. The count test returns first, so the loop only indexes the
        /// list when it has exactly as many entries as there are items.
        /// </summary>
        private bool EventTextItemChanged
        {
            get
            {
                if (TextItemCountChanged)
                {
                    return true;
                }
                for (int i = 0; i < ItemData.TextCount; i++)
                {
                    if (ItemData.GetTextItem(i).Version != textItemVersionList[i])
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Compares counts only; used on its own by UpdateControl to decide whether the vertical
        /// limit cache must be reset.
        /// </summary>
        private bool TextItemCountChanged
        {
            get
            {
                return !(ItemData.TextCount == textItemVersionList.Count);
            }
        }
        /// <summary>
        /// Detaches the edit box from Controls and unhooks its four handlers. The -= with a new
        /// delegate works because delegates compare equal by target and method.
        /// </summary>
        private void DestroyEditingTextBox(bool dispose)
        {
            try
            {
                if (controlTextBoxEdit != null)
                {
                    this.Controls.Remove(controlTextBoxEdit);
                    controlTextBoxEdit.KeyUp -= new KeyEventHandler(textBox_KeyUp);
                    controlTextBoxEdit.KeyDown -= new KeyEventHandler(textBox_KeyDown);
                    controlTextBoxEdit.LostFocus -= new EventHandler(textBox_LostFocus);
                    controlTextBoxEdit.Leave -= new EventHandler(textBox_LostFocus);
                    if (dispose) { controlTextBoxEdit.Dispose(); }
                    // Set to null so the next UpdateText can open a fresh box.
                    controlTextBoxEdit = null;
                }
            }
            catch (System.Exception e)
            {
                ExceptionHandler.Log(e);
                // Cleared after a failure as well, so later updates do not keep using a
                // half-removed box.
                controlTextBoxEdit = null;
            }
        }
        /// <summary>
        /// For each text item whose data, version, selection, highlight or background changed,
        /// either opens the inline edit box (item in EditMode) or closes this item's box and marks
        /// static text for repaint.
        /// </summary>
        private void UpdateText(UserControlElementItemData itemData, bool dataItemChanged,
                                        bool selectedChanged, bool highlightedChanged, bool backgroundChanged)
        {
            UserControlElementItemData.TextItem item;
            bool textItemEditing = false;
            bool textItemInvalidated = false;

            // Check text item version list
            while (textItemVersionList.Count < ItemData.TextCount)
            {
                // New entries start at 0, so a newly added item whose Version is nonzero counts as
                // changed on its first pass.
                textItemVersionList.Add(0);
            }
            // Selection, highlight and background changes also let an item through, which matters
            // for opening or closing the edit box; static text only counts as refreshed on a data
            // or version change.
            for (int i = 0; i < itemData.TextCount; i++)
            {
                item = itemData.GetTextItem(i);
                if (((dataItemChanged || item.Version != textItemVersionList[i]) ||
                                            selectedChanged | highlightedChanged | backgroundChanged))
                {
                    // Update text
                    if (item.EditMode && !textItemEditing)
                    {
                        // Created only when no box exists. A box already open is kept as it is,
                        // and any later item in EditMode in the same pass is skipped through
                        // textItemEditing.
                        if (controlTextBoxEdit == null)
                        {
                            controlTextBoxEdit = new ControlTextBox();
                            this.Controls.Add(controlTextBoxEdit);
                            // Tag links the box to its TextItem so the key and focus handlers know
                            // which item to end.
                            controlTextBoxEdit.Tag = item;
                            controlTextBoxEdit.Text = item.Text;
                            controlTextBoxEdit.Multiline = false;
                            controlTextBoxEdit.KeyUp += new KeyEventHandler(textBox_KeyUp);
                            controlTextBoxEdit.KeyDown += new KeyEventHandler(textBox_KeyDown);
                            controlTextBoxEdit.LostFocus += new EventHandler(textBox_LostFocus);
                            controlTextBoxEdit.Leave += new EventHandler(textBox_LostFocus);
                            // Placed exactly over the item's text rectangle in client coordinates.
                            controlTextBoxEdit.Width = item.Width;
                            controlTextBoxEdit.Height = item.Height;
                            controlTextBoxEdit.Left = item.Left;
                            controlTextBoxEdit.Top = item.Top;
                            // Focused after it is added and placed so typing goes straight into
                            // it; losing focus later ends the edit.
                            controlTextBoxEdit.Focus();
                        }
                        textItemEditing = true;
                    }
                    else
                    {
                        // Only the edit box of this text item ends here, not another's being edited.
                        if (controlTextBoxEdit != null && controlTextBoxEdit.Tag == item)
                        {
                            DestroyEditingTextBox(true);
                        }
                        // Only refresh static text
                        if (dataItemChanged || item.Version != textItemVersionList[i])
                        {
                            // Selection, highlight or background changes alone do not count here;
                            // static text is repainted from data in OnPaint.
                            TextItemUpdateCount++;
                            textItemInvalidated = true;
                        }
                    }
                    // Stored for every processed item, editing or not, so the same version is not
                    // handled twice.
                    textItemVersionList[i] = item.Version;
                }
            }
            // Changed text can move the lowest text edge that limits horizontal splitter dragging.
            // MaxVerticalMovement only recomputes if UpdateControl reset the cache to 0.
            if (textItemInvalidated && itemData.HSplitterCount > 0)
            {
                MaxVerticalMovement();
            }
        }

        /// <summary>
        /// Hooked to both LostFocus and Leave; each calls EndEdit(true) on the TextItem held in
        /// Tag.
        /// </summary>
        private void textBox_LostFocus(object sender, EventArgs e)
        {
            if (sender != null)
            {
                ControlTextBox textBox = (ControlTextBox)sender;
                // The type test makes the cast below succeed; a Tag of any other type is ignored.
                if (textBox.Tag != null && textBox.Tag is UserControlElementItemData.TextItem)
                {
                    UserControlElementItemData.TextItem textItem = (UserControlElementItemData.TextItem)textBox.Tag;
                    if (textItem != null)
                    {
                        textItem.EndEdit(true);
                    }
                }
            }
        }

        /// <summary>
        /// Return calls EndEdit(true) and Escape calls EndEdit(false); other keys are left to the
        /// text box. Only acts while the item is still in EditMode.
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender != null)
            {
                ControlTextBox textBox = (ControlTextBox)sender;
                if (textBox.Tag != null && textBox.Tag is UserControlElementItemData.TextItem)
                {
                    UserControlElementItemData.TextItem textItem = (UserControlElementItemData.TextItem)textBox.Tag;
                    if (textItem != null && textItem.EditMode)
                    {
                        if (e.KeyCode == Keys.Return)
                        {
                            textItem.EndEdit(true);
                        }
                        else if (e.KeyCode == Keys.Escape)
                        {
                            textItem.EndEdit(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the same two keys as textBox_KeyDown; the EditMode test makes it do nothing for
        /// an item whose edit has already ended.
        /// </summary>
        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (sender != null)
            {
                ControlTextBox textBox = (ControlTextBox)sender;
                if (textBox.Tag != null && textBox.Tag is UserControlElementItemData.TextItem)
                {
                    UserControlElementItemData.TextItem textItem = (UserControlElementItemData.TextItem)textBox.Tag;
                    if (textItem != null && textItem.EditMode)
                    {
                        if (e.KeyCode == Keys.Return)
                        {
                            textItem.EndEdit(true);
                        }
                        else if (e.KeyCode == Keys.Escape)
                        {
                            textItem.EndEdit(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as EventTextItemChanged for vertical splitters: a count difference returns
        /// before the loop can index past the version list.
        /// </summary>
        private bool EventVSplitterItemChanged
        {
            get
            {
                if (EventVSplitterItemCountChanged)
                {
                    return true;
                }
                for (int i = 0; i < ItemData.VSplitterCount; i++)
                {
                    if (ItemData.GetVSplitterItem(i).Version != vSplitterItemVersionList[i])
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Count-only test, also used by UpdateControl to decide on resetting the vertical limit
        /// cache.
        /// </summary>
        private bool EventVSplitterItemCountChanged
        {
            get
            {
                return !(ItemData.VSplitterCount == vSplitterItemVersionList.Count);
            }
        }
        /// <summary>
        /// Keeps one splitter control per vertical splitter item, hides surplus ones, and copies
        /// position, size, style and drag range from changed items.
        /// </summary>
        private void UpdateVSplitter(UserControlElementItemData itemData, bool dataItemChanged)
        {
            // Check vertical splitter item version list
            while (vSplitterItemVersionList.Count < ItemData.VSplitterCount)
            {
                // Padding with 0 makes new items with a nonzero Version count as changed.
                vSplitterItemVersionList.Add(0);
            }
            UserControlElementItemData.VSplitter item;
            while (vSplitterList.Count < itemData.VSplitterCount)
            {
                // Created on demand, one per splitter item, with its events hooked once here; the
                // list only grows.
                UserControlElementItemVSplitter vSplit = new UserControlElementItemVSplitter();
                vSplit.SplitterMoved += new UserControlElementItemVSplitter.SplitterMovedEventHandler(vSplit_SplitterMoved);
                vSplit.DoubleClick += new EventHandler(vSplit_DoubleClick);
                vSplitterList.Add(vSplit);
                this.Controls.Add(vSplit);
            }
            // Splitters beyond the current item count are hidden and kept for reuse if the count
            // grows again.
            for (int i = itemData.VSplitterCount; i < vSplitterList.Count; i++)
            {
                vSplitterList[i].Visible = false;
            }
            for (int i = 0; i < itemData.VSplitterCount; i++)
            {
                item = itemData.GetVSplitterItem(i);
                // Items with Left of 0 or less are skipped: their control is neither positioned
                // nor made visible in this pass.
                if (item.Left > 0)
                {
                    // The third test catches a splitter past its right limit. Example: Width 300
                    // and MaxDeltaPosX 40 give a limit of 260, so an item at Left 270 is reapplied
                    // on every pass.
                    if (dataItemChanged || vSplitterItemVersionList[i] != item.Version || item.Left > Width - item.MaxDeltaPosX)
                    {
                        vSplitterItemVersionList[i] = item.Version;
                        vSplitterList[i].SplitterStyle = item.SplitterStyle;
                        vSplitterList[i].VisibleLine = item.VisibleLine;
                        vSplitterList[i].Left = item.Left;
                        vSplitterList[i].Top = item.Top;
                        vSplitterList[i].Height = item.Height;
                        vSplitterList[i].Width = item.Width;
                        // The drag range runs from MinimumPosX to Width − MaxDeltaPosX; Width
                        // reads the data size, so the range follows the item's width.
                        vSplitterList[i].SetPosRange(item.MinimumPosX, Width - item.MaxDeltaPosX);
                        vSplitterList[i].Visible = true;
                        VSpliterItemUpdateCount++;
                    }
                }
            }
        }
        /// <summary>
        /// Passes the clicked splitter control itself to the parent element.
        /// </summary>
        private void vSplit_DoubleClick(object sender, EventArgs e)
        {
            UserControlElementItemVSplitter vSplitter = sender as UserControlElementItemVSplitter;
            if (ItemData.ParentElement != null && vSplitter != null)
            {
                ItemData.ParentElement.DoubleClickVSplitter(vSplitter);
            }
        }

        /// <summary>
        /// Splitters are matched by index across items: moving splitter i here sets Left of
        /// splitter i in every item of the parent's AllItemList that has one, keeping columns
        /// aligned. Items with fewer splitters are skipped. A resize notice for this item then goes
        /// to the parent.
        /// </summary>
        private void vSplit_SplitterMoved(UserControlElementItemVSplitter splitter, int newPosX)
        {
            int index = vSplitterList.IndexOf(splitter);
            if (index >= 0 && ItemData.ParentElement != null)
            {
                foreach (UserControlElementItemData itemData in ItemData.ParentElement.AllItemList)
                {
                    if (itemData.VSplitterCount > index)
                    {
                        itemData.GetVSplitterItem(index).Left = newPosX;
                    }
                }
                ItemData.ParentElement.NotifyUpdate(new UserControlElement.NotifyUpdateResize(ItemData));
            }
        }

        /// <summary>
        /// Same scheme as for vertical splitters, applied to horizontal splitters.
        /// </summary>
        private bool EventHSplitterItemChanged
        {
            get
            {
                if (EventHSplitterItemCountChanged)
                {
                    return true;
                }
                for (int i = 0; i < ItemData.HSplitterCount; i++)
                {
                    if (ItemData.GetHSplitterItem(i).Version != hSplitterItemVersionList[i])
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Count-only test, used by UpdateControl to decide on resetting the vertical limit cache.
        /// </summary>
        private bool EventHSplitterItemCountChanged
        {
            get
            {
                return !(hSplitterItemVersionList.Count == ItemData.HSplitterCount);
            }
        }
        /// <summary>
        /// Keeps one splitter control per horizontal splitter item. It applies changed properties
        /// and raises each splitter's MaximumPosY to at least the content limit from
        /// MaxVerticalMovement.
        /// </summary>
        private void UpdateHSplitter(UserControlElementItemData itemData, bool dataItemChanged)
        {
            // Check horizontal splitter item version list
            while (hSplitterItemVersionList.Count < ItemData.HSplitterCount)
            {
                // Padding with 0 makes new items with a nonzero Version count as changed.
                hSplitterItemVersionList.Add(0);
            }
            UserControlElementItemData.HSplitter item;
            while (hSplitterList.Count < itemData.HSplitterCount)
            {
                // Created on demand and added to Controls before the limit is computed, so in the
                // no-text case its own bottom already counts.
                UserControlElementItemHSplitter hSplit = new UserControlElementItemHSplitter();
                hSplit.SplitterMoved += new UserControlElementItemHSplitter.SplitterMovedEventHandler(hSplit_SplitterMoved);
                hSplitterList.Add(hSplit);
                this.Controls.Add(hSplit);


                MaxVerticalMovement();

                // Max vertical movement
                hSplit.MaximumPosY = 0;
                // MaximumPosY 0 means no limit yet; the loop below raises it. BringToFront keeps
                // the splitter above the other child controls in z-order.
                hSplit.BringToFront();
            }
            // Surplus splitters are hidden, not removed, for reuse.
            for (int i = itemData.HSplitterCount; i < hSplitterList.Count; i++)
            {
                hSplitterList[i].Visible = false;
            }
            for (int i = 0; i < itemData.HSplitterCount; i++)
            {
                item = itemData.GetHSplitterItem(i);
                // Only changed items are applied, and each property is assigned only when it
                // differs, so unchanged values are not set again.
                if (dataItemChanged || hSplitterItemVersionList[i] != item.Version)
                {
                    hSplitterItemVersionList[i] = item.Version;
                    if (hSplitterList[i].VisibleLine != item.VisibleLine)
                    {
                        hSplitterList[i].VisibleLine = item.VisibleLine;
                    }
                    hSplitterList[i].SplitterStyle = item.SplitterStyle;
                    if (hSplitterList[i].Left != item.Left)
                    {
                        hSplitterList[i].Left = item.Left;
                    }
                    // The limit is only ever raised here, to the larger of the cached limit and
                    // the item's Top. Example: limit 36, Top 20, current 0 gives 36; Top 50 with
                    // limit 36 gives 50.
                    if (hSplitterList[i].MaximumPosY < maxVerticalMovement)
                    {
                        if (maxVerticalMovement <= item.Top)
                        {
                            hSplitterList[i].MaximumPosY = item.Top;
                        }
                        else
                        {
                            hSplitterList[i].MaximumPosY = maxVerticalMovement;
                        }
                    }
                    // Top is taken from data only when it lies within the limit or no limit is
                    // set. Example: limit 36 with Top 20 moves the splitter; Top 40 with limit 36
                    // leaves it where it was.
                    if (item.Top <= hSplitterList[i].MaximumPosY || hSplitterList[i].MaximumPosY == 0)
                    {
                        if (hSplitterList[i].Top != item.Top)
                        {
                            hSplitterList[i].Top = item.Top;
                        }
                    }
                    if (hSplitterList[i].Width != item.Width)
                    {
                        hSplitterList[i].Width = item.Width;
                    }
                    if (hSplitterList[i].Height != item.Height)
                    {
                        hSplitterList[i].Height = item.Height;
                    }
                    if (hSplitterList[i].LineShift != item.LineShift)
                    {
                        hSplitterList[i].LineShift = item.LineShift;
                    }
                    // Shown once applied; hidden ones beyond the count stay hidden.
                    hSplitterList[i].Visible = true;
                    HSpliterItemUpdateCount++;
                }
            }
        }
        /// <summary>
        /// Writes the dragged position back to the matching data item and grows or shrinks the item
        /// so the splitter stays at its bottom.
        /// </summary>
        private void hSplit_SplitterMoved(UserControlElementItemHSplitter splitter, int newPosY)
        {
            int index = hSplitterList.IndexOf(splitter);
            if (index >= 0)
            {
                ItemData.GetHSplitterItem(index).Top = newPosY;
                // Height becomes the splitter's new Top plus its height. Example: dragged to 40
                // with a 4-pixel splitter makes the item 44 high.
                ItemData.Size = new Size(ItemData.Size.Width, newPosY + ItemData.GetHSplitterItem(index).Height);
                // The data height now differs from the control's, which InternalUpdateControl also
                // detects and reports as a size change.
                updateControlArgs.SetSizeChanged(true);
                if (ItemData.ParentElement != null)
                {
                    // The resize notice lets the parent relayout; Refresh repaints it at once.
                    ItemData.ParentElement.NotifyUpdate(new UserControlElement.NotifyUpdateResize(ItemData));
                    ItemData.ParentElement.Refresh();
                }
            }
        }
        #endregion

        #region Control

        /// <summary>
        /// Control independent drawing routines
        /// </summary>
        private void UpdateControl(UserControlElementItemData itemData, UpdateControlArgs args)
        {

            // Background counts as changed when the size changed, the style differs from the last
            // one painted, or the parent element asks for a style update.
            bool backgroundChanged = NeedBackgroundUpdate(args.SizeChanged, background != itemData.Background);

            // Nothing is rebuilt unless at least one of these differs from the state stored at the
            // end of the previous pass. Selection and highlight are compared with the stored
            // fields, not the painted state.
            if ((args.DataItemChanged || args.SizeChanged || EventVSplitterItemChanged || EventHSplitterItemChanged
                || EventTextItemChanged || (itemData.Selected != selected) || highlighted != itemData.Highlighted) || backgroundChanged)
            {
                if (itemData.HSplitterCount > 0)
                {
                    // Data or count changes can move the lowest content edge, so the cached
                    // vertical limit is reset to 0 for a recompute during this pass.
                    if (args.DataItemChanged || EventVSplitterItemCountChanged
                                                     || EventHSplitterItemCountChanged
                                                     || TextItemCountChanged)
                    {
                        maxVerticalMovement = 0;
                    }
                }
                // Text is updated before the splitters, so a limit recomputed in UpdateText is
                // already in place when UpdateHSplitter sets MaximumPosY.
                UpdateBackground(itemData, args.SizeChanged, backgroundChanged);
                UpdateText(itemData, args.DataItemChanged,
                    (selected != itemData.Selected), (highlighted != itemData.Highlighted), backgroundChanged);
                UpdateVSplitter(itemData, args.DataItemChanged);
                UpdateHSplitter(itemData, args.DataItemChanged);
                // Stored only after all parts ran, so the next pass compares against what was just
                // applied.
                selected = itemData.Selected;
                highlighted = itemData.Highlighted;
                enabled = itemData.Enabled;
            }
        }
        #endregion
        /// <summary>
        /// Overridable entry point; runs the full update only when data is bound.
        /// </summary>
        protected virtual void UpdateControl(UpdateControlArgs args)
        {
            if (args.ItemData != null && args.ItemData != null)
            {
                UpdateControl(args.ItemData, args);
            }
        }


        /// <summary>
        /// Syncs the control's base location and size to the bound data, runs UpdateControl, then
        /// clears the pending flags.
        /// </summary>
        internal void InternalUpdateControl()
        {
            if (ItemData != null && updateControlArgs != null)
            {
                // Compared before the sync below; afterwards the two sizes would always match.
                updateControlArgs.SetSizeChanged(base.Size != ItemData.Size);

                if (base.Location != ItemData.Location)
                {
                    // Reassigned only when different.
                    base.Location = ItemData.Location;
                }
                if (base.Size != ItemData.Size)
                {
                    base.Size = ItemData.Size;
                }
                UpdateControl(updateControlArgs);
                // Clearing updating lets Update queue the control again; clearing the data flag
                // makes later passes react only to versions and state changes.
                updating = false;
                updateControlArgs.SetItemDataChanged(false);
            }
        }

        /// <summary>
        /// Binding a different object marks the data as changed for the next update; rebinding the
        /// same object changes nothing. Null is refused with a trace message and the old binding
        /// stays.
        /// </summary>
        internal void SetItemData(UserControlElementItemData itemData)
        {
            if (itemData != null)
            {
                if (updateControlArgs != null)
                {
                    updateControlArgs.SetItemData(itemData);
                }
            }
            else
            {
                InternalTrace.Error("not allowed");
            }
        }

        /// <summary>
        /// A resize can move the lowest child edge for items with horizontal splitters; the
        /// recompute only happens while the cache is 0.
        /// </summary>
        private void UserControlBase_Resize(object sender, EventArgs e)
        {
            if (ItemData?.HSplitterCount > 0)
            {
                MaxVerticalMovement();
            }
        }
        /// <summary>
        /// Queues this control on the parent's UpdateItemList for a later InternalUpdateControl.
        /// Does nothing without data or parent.
        /// </summary>
        public void Update()
        {
            if (ItemData != null)
            {
                if (ItemData.ParentElement != null)
                {
                    if (!updating)
                    {
                        // The list check and the updating flag both keep duplicates of this
                        // control out of the list.
                        if (ItemData.ParentElement.UpdateItemList.IndexOf(this) < 0)
                        {
                            ItemData.ParentElement.UpdateItemList.Add(this);
                        }
                        // User control will add to updated list on internal update
                        updating = true;
                    }
                }
            }
        }

        /// <summary>
        /// Activates this item once the parent has marked it for activation and that time has
        /// passed.
        /// </summary>
        protected override void OnIdle()
        {
            base.OnIdle();

            if (ItemData != null && ItemData.ParentElement != null)
            {
                if (Visible)
                {
                    UserControlElement element = ItemData.ParentElement;

                    // Only the item the parent marked acts, and only when its activation time is
                    // due; the mark is reset right after ProtectedActivateItem.
                    if (ItemData == element.GetActivateItemData() && element.GetActivateDateTime() <= DateTime.Now)
                    {
                        ProtectedActivateItem();
                        ItemData.ResetActivateItem();
                    }
                }
            }
        }
        #region Item Event Routines

        /// <summary>
        /// Event Routines
        /// </summary>

        private bool selected;
        /// <summary>
        /// Highlight state last applied by UpdateControl, compared with the data on the next pass.
        /// </summary>
        private bool highlighted;
        /// <summary>
        /// Set while a drag is over the client area; OnPaintTextItems then draws the selection
        /// overlay.
        /// </summary>
        private bool draggedOver;
        /// <summary>
        /// Re-entrancy guard for UserControlElementItem_KeyDown: a key event raised while one is
        /// being handled is ignored.
        /// </summary>
        private bool isDblClicked;

        /// <summary>
        /// Owned by this control; disposed on replacement and in Dispose.
        /// </summary>
        private Bitmap bitmapBackground;
        private bool enabled;
        private bool isFree;

        protected bool DraggedOver { get => draggedOver; set => draggedOver = value; }
        public Point MouseDownPos { get => mouseDownPos; set => mouseDownPos = value; }

        /// <summary>
        /// Screen coordinates from Control.MousePosition, taken at mouse down; converted with
        /// PointToClient when used.
        /// </summary>
        private Point mouseDownPos;

        /// <summary>
        /// False when the item was in EditMode at mouse down. Then a selected item no longer maps
        /// clicks outside its text items to text item 0.
        /// </summary>
        private bool isTextItemOnItemEventEnabled;
        /// <summary>
        /// Applies mouse-driven selection rules for selectable items; non-selectable items and
        /// other buttons are ignored.
        /// </summary>
        protected void SelectItem(MouseButtons button, Keys modifierKeys)
        {
            if (ItemData != null)
            {
                if (ItemData.Selectable)
                {
                    if (button == MouseButtons.Left)
                    {
                        // Ctrl toggles this item; Shift and Shift+Ctrl extend through
                        // SelectMultiItems. Any other modifier combination, e.g. Alt, changes
                        // nothing.
                        if (ItemData.MulitSelect && modifierKeys != Keys.None)
                        {
                            if (modifierKeys == Keys.Control)
                            {
                                ItemData.SetSelection(true, !ItemData.Selected,
                                             SelectedChangedEventArgs.States.MouseButtonLeft, ModifierKeyState.Ctrl);
                            }
                            else if (modifierKeys == Keys.Shift)
                            {
                                ItemData.SelectMultiItems(ModifierKeyState.Shift);
                            }
                            else if (modifierKeys == (Keys.Shift | Keys.Control))
                            {
                                ItemData.SelectMultiItems(ModifierKeyState.Shift | ModifierKeyState.Ctrl);
                            }
                        }
                        else
                        {
                            // Without multi-select or modifiers, the parent's selection removes
                            // every item except this one.
                            if (ItemData.ParentElement != null && ItemData.ParentElement.SelectedItems != null)
                            {
                                ItemData.ParentElement.SelectedItems.RemoveAllExcept(ItemData,
                                           SelectedChangedEventArgs.States.MouseButtonLeft, ModifierKeyState.None);
                            }
                        }
                    }
                    else if (button == MouseButtons.Right)
                    {
                        // Right-click on an already selected item keeps the current selection and
                        // sends SetSelection(true, true) for this item.
                        if (ItemData.Selected)
                        {
                            ItemData.SetSelection(true, true,
                                      SelectedChangedEventArgs.States.MouseButtonRight, ModifierKeyState.None);
                        }
                        else
                        {
                            if (ItemData.ParentElement != null && ItemData.ParentElement.SelectedItems != null)
                            {
                                // Ctrl+right-click on an unselected item re-selects the last
                                // selected item instead of this one; a plain right-click reduces
                                // the selection to this item.
                                if (modifierKeys == Keys.Control && ItemData.ParentElement.SelectedItems.LastItem != null)
                                {
                                    ItemData.ParentElement.SelectedItems.LastItem.SetSelection(true, true,
                                             SelectedChangedEventArgs.States.MouseButtonRight, ModifierKeyState.Ctrl);
                                }
                                else
                                {
                                    ItemData.ParentElement.SelectedItems.RemoveAllExcept(ItemData,
                                        SelectedChangedEventArgs.States.MouseButtonRight, ModifierKeyState.None);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the hover highlight that stayed on while the menu was open.
        /// </summary>
        public virtual void ContextMenuClosed()
        {
            if (ItemData != null)
            {
                ItemData.Highlighted = false;
            }
        }

        /// <summary>
        /// Needs at least one text item. The overlay runs from just left of text item 0 to the
        /// right edge. Example: item Left 20, Top 2, display 200×24 gives rectangle (19, 2, 179,
        /// 22).
        /// </summary>
        protected virtual void OnPaintSelection(Graphics graphics)
        {
            UserControlElementItemData.TextItem textItem = ItemData.GetTextItem(0);
            Rectangle rect = new Rectangle(textItem.Left - 1, textItem.Top, DisplayRectangle.Width - textItem.Left - 1, DisplayRectangle.Height - 2);
            DrawGradientBrush(graphics, rect, System.Drawing.SystemColors.Highlight, 75);
        }

        /// <summary>
        /// Same rectangle as the selection overlay, drawn with the weaker alpha 40.
        /// </summary>
        protected virtual void OnPaintHighlight(Graphics graphics)
        {
            UserControlElementItemData.TextItem textItem = ItemData.GetTextItem(0);
            Rectangle rect = new Rectangle(textItem.Left - 1, textItem.Top, DisplayRectangle.Width - textItem.Left - 1, DisplayRectangle.Height - 2);
            DrawGradientBrush(graphics, rect, System.Drawing.SystemColors.Highlight, 40);
        }

        /// <summary>
        /// Draws every text item, then puts the selection, drag or highlight overlay over the first
        /// one.
        /// </summary>
        private void OnPaintTextItems(Graphics graphics)
        {
            UserControlElementItemData.TextItem textItem;
            for (int i = 0; i < ItemData.TextCount; i++)
            {
                textItem = ItemData.GetTextItem(i);

                // Uses the whole display height instead of the item's, so StringFormat's vertical
                // alignment applies over the full row.
                Rectangle rect = new Rectangle(textItem.Left, textItem.Top, textItem.Width, DisplayRectangle.Height);


                Color color = textItem.TextColor;
                // On the VisualManager background the style's caption text color replaces the item
                // color, except for items using CurrItemTextColor.
                if (ItemData.Background == UserControlElementItemData.BackgroundStyle.VisualManager && color != utilUI.Colors.CurrItemTextColor)
                {
                    color = utilUI.VisualStyle.Get(Util.VisualStyle.StyleKey.TaskGroup_Caption_Text);
                }
                // Disabled overrides every other color choice.
                if (!ItemData.Enabled)
                {
                    color = utilUI.Colors.DisabledTextColor;

                }

                if (textItem.Visible)
                {
                    using (SolidBrush brush = new SolidBrush(color))
                    {
                        graphics.DrawString(textItem.Text, textItem.Font, brush, rect, textItem.StringFormat);
                    }
                }
                // Overlays are tied to text item 0. For an unselected item a drag over wins over
                // the hover highlight; a selected item always gets the selection overlay.
                if (i == 0 && !ItemData.Selected)
                {
                    if (DraggedOver)
                    {
                        OnPaintSelection(graphics);
                    }
                    else if (ItemData.Highlightable && ItemData.Highlighted)
                    {
                        OnPaintHighlight(graphics);
                    }
                }
                else if (i == 0 && ItemData.Selected)
                {
                    // Selection
                    OnPaintSelection(graphics);
                }
            }
        }

        /// <summary>
        /// Draws each image item from the parent element's image list, plus its overlays; without a
        /// parent nothing is drawn.
        /// </summary>
        private void OnPaintImageItems(Graphics graphics)
        {
            if (ItemData.ParentElement != null)
            {
                UserControlElementItemData.ImageItem imageItem;
                for (int i = 0; i < ItemData.ImageCount; i++)
                {
                    imageItem = ItemData.GetImageItem(i);
                    // A negative ImageIndex means no image in this slot.
                    if (imageItem.ImageIndex >= 0)
                    {
                        // Create image attribute use in case of disabled
                        using (ImageAttributes attribute = new ImageAttributes())
                        {
                            if (!ItemData.Enabled)
                            {
                                // When disabled, the red, green and blue rows are identity and
                                // alpha is scaled to 0.4, so image and overlays draw faded.
                                ColorMatrix matrix = new ColorMatrix(new float[][] {new float[] { 1.0F, 0.0F, 0.0F, 0.0F, 0.0F },
                                                                                          new float[] { 0.0F, 1.0F, 0.0F, 0.0F, 0.0F },
                                                                                            new float[] { 0.0F, 0.0F, 1.0F, 0.0F, 0.0F },
                                                                                            new float[] { 0.0F, 0.0F, 0.0F, 0.4F, 0.0F },
                                                                                            new float[] { 0.001F, 0.001F, 0.001F, 0.0F, 1.0F } });
                                attribute.SetColorMatrix(matrix, ColorMatrixFlag.Default);
                            }
                            // The source area is (0, 0, Size) of the bitmap and is drawn into the
                            // item's Rect, scaling when the two sizes differ.
                            ResourceImageList imageList = ItemData.ParentElement.ImageList;
                            // Draw item image
                            graphics.DrawImage((Bitmap)imageList[imageItem.ImageIndex], imageItem.Rect,
                                0, 0, imageItem.Size.Width, imageItem.Size.Height, GraphicsUnit.Pixel, attribute);
                            // Draw overlays
                            foreach (int overlayIndex in imageItem.Overlays)
                            {
                                // Each overlay is drawn into the same rectangle over the base
                                // image, with the same attributes; null overlay bitmaps are
                                // skipped.
                                Bitmap overlayBitmap = imageList[overlayIndex];
                                if (overlayBitmap != null)
                                {
                                    graphics.DrawImage(overlayBitmap, imageItem.Rect, 0, 0,
                                                    imageItem.Size.Width, imageItem.Size.Height,
                                                        GraphicsUnit.Pixel, attribute);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Text is drawn before images, so images appear on top of text and overlays.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ItemData != null)
            {
                // A shared rendering hint keeps text in all items drawn the same way.
                e.Graphics.TextRenderingHint = utilUI.Fonts.TextRenderingHint;
                OnPaintTextItems(e.Graphics);
                OnPaintImageItems(e.Graphics);
            }
        }

        #region Context Menu
        /// <summary>
        /// Context menu
        /// </summary>
        public void ShowContextMenu(Point pt, ContextMenuStrip contextMenuStrip)
        {
            // Opens the menu at a screen point, choosing the drop-down direction and shifting the
            // point so the menu fits on the screen under the cursor.
            if (ItemData != null && ItemData.ParentElement != null)
            {
                BeforeShowContextMenuStripEventArgs eventArgs = new BeforeShowContextMenuStripEventArgs(ItemData.ParentElement, pt, contextMenuStrip);
                // The menu opens only when Callback returns true for the before-show arguments.
                if (Callback(eventArgs))
                {
                    Rectangle screen = Screen.FromPoint(pt).Bounds;
                    // Submenus open to the left when the items are wider than the space right of
                    // the point.
                    if (ItemData.ParentElement.IsContextMenuItemLargerThenScreenWidth(contextMenuStrip.Items, screen.Right - pt.X))
                    {
                        contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.Left;
                    }
                    else
                    {
                        contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.Default;
                    }
                    // Submenus open upward when the items reach below the screen bottom, keeping a
                    // left choice as AboveLeft.
                    if (ItemData.ParentElement.IsContextMenuItemLowerThenScreenBottom(contextMenuStrip.Items, screen.Bottom - pt.Y))
                    {
                        if (contextMenuStrip.DefaultDropDownDirection == ToolStripDropDownDirection.Left)
                        {
                            contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.AboveLeft;
                        }
                        else
                        {
                            contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.AboveRight;
                        }
                    }
                    else if (contextMenuStrip.DefaultDropDownDirection != ToolStripDropDownDirection.Left)
                    {
                        contextMenuStrip.DefaultDropDownDirection = ToolStripDropDownDirection.Default;
                    }
                    // Keeps the whole menu on the screen. Example: right edge 1920, menu width
                    // 200, point X 1800 gives X 1720.
                    if (pt.X > screen.Right - contextMenuStrip.Width)
                    {
                        pt.X = screen.Right - contextMenuStrip.Width;
                    }
                    if (pt.Y > screen.Bottom - contextMenuStrip.Height)
                    {
                        pt.Y = screen.Bottom - contextMenuStrip.Height;
                    }
                    // Show(control, x, y) takes coordinates relative to the control, so the screen
                    // point is converted.
                    pt = PointToClient(pt);
                    // Hidden first so the tooltip does not cover the menu.
                    ItemData.ToolTip.Hide();
                    // The owner the menu's click handler looks for; Mono leaves SourceControl empty here.
                    contextMenuStrip.Tag = this;
                    contextMenuStrip.Show(this, pt.X, pt.Y);
                }
            }
        }

        /// <summary>
        /// Wraps the clicked menu item for the callback and returns its result; false with no data
        /// or parent.
        /// </summary>
        public virtual bool ExecuteToolStripDropDownItem(ToolStripDropDownItem toolStripDropDownItem)
        {
            if (ItemData != null && ItemData.ParentElement != null)
            {
                ExecuteToolStripDropDownItemEventArgs eventArgs = new ExecuteToolStripDropDownItemEventArgs(ItemData.ParentElement, toolStripDropDownItem);
                return Callback(eventArgs);
            }
            return false;
        }

        /// <summary>
        /// Each Execute method wraps its index in the matching argument class and returns
        /// Callback's result; without data or parent nothing is sent and false is returned.
        /// </summary>
        public bool ExecuteItemClicked(int index)
        {
            if (ItemData != null && ItemData.ParentElement != null)
            {
                ItemClickedEventArgs eventArgs = new ItemClickedEventArgs(ItemData.ParentElement, index);
                return Callback(eventArgs);
            }
            return false;
        }

        public bool ExecuteItemDoubleClicked(int index)
        {
            if (ItemData != null && ItemData.ParentElement != null)
            {
                ItemDoubleClickedEventArgs eventArgs = new ItemDoubleClickedEventArgs(ItemData.ParentElement, index);
                return Callback(eventArgs);
            }
            return false;
        }

        /// <summary>
        /// The data string is passed through unchanged to the callback arguments.
        /// </summary>
        public bool ExecutePropertyImageItemClicked(int index, string data)
        {
            if (ItemData != null && ItemData.ParentElement != null)
            {
                PropertyImageItemClickedEventArgs eventArgs = new PropertyImageItemClickedEventArgs(ItemData.ParentElement, index, data);
                return Callback(eventArgs);
            }
            return false;
        }

        public bool ExecuteImageItemClicked(int index)
        {
            if (ItemData != null && ItemData.ParentElement != null)
            {
                ImageItemClickedEventArgs eventArgs = new ImageItemClickedEventArgs(ItemData.ParentElement, index);
                return Callback(eventArgs);
            }
            return false;
        }

        public bool ExecuteImageItemDoubleClicked(int index)
        {
            if (ItemData != null && ItemData.ParentElement != null)
            {
                ImageItemDoubleClickedEventArgs eventArgs = new ImageItemDoubleClickedEventArgs(ItemData.ParentElement, index);
                return Callback(eventArgs);
            }
            return false;
        }

        public class BeforeShowContextMenuStripEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Arguments for the callback that decides whether ShowContextMenu opens the menu;
            /// carries the screen point and the menu.
            /// </summary>
            private ContextMenuStrip contextMenuStrip;
            private Point pt;
            public ContextMenuStrip ContextMenuStrip { get => contextMenuStrip; }
            public Point Pt { get => pt; set => pt = value; }
            public BeforeShowContextMenuStripEventArgs(UserControlElement element, Point pt, ContextMenuStrip contextMenuStrip) : base(element)
            {
                this.contextMenuStrip = contextMenuStrip;
                this.pt = pt;
            }
        }
        /***********************************/
        public class ExecuteToolStripDropDownItemEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Arguments carrying the drop-down menu item to execute.
            /// </summary>
            private ToolStripDropDownItem toolStripDropDownItem;
            public ToolStripDropDownItem ToolStripDropDownItem { get => toolStripDropDownItem; }
            internal ExecuteToolStripDropDownItemEventArgs(UserControlElement element, ToolStripDropDownItem toolStripDropDownItem) : base(element)
            {
                this.toolStripDropDownItem = toolStripDropDownItem;
            }
        }
        #endregion

        public class ModifierKeyEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Base for arguments that carry which modifier keys were held.
            /// </summary>
            private ModifierKeyState modifier;
            public ModifierKeyState Modifier { get => modifier; }
            public static bool ModifierIsCtrl(ModifierKeyState modifier)
            {
                // Tests the Ctrl bit, so a combined Shift|Ctrl value (3 & 2 = 2) also counts as
                // Ctrl.
                return (modifier & ModifierKeyState.Ctrl) == ModifierKeyState.Ctrl;
            }
            public static bool ModifierIsShift(ModifierKeyState modifier)
            {
                return (modifier & ModifierKeyState.Shift) == ModifierKeyState.Shift;
            }
            public static bool ModifierIsNone(ModifierKeyState modifier)
            {
                return modifier == ModifierKeyState.None;
            }
            public static ModifierKeyState GetModifier(Keys modifier)
            {
                // Only exact combinations map: Control, Shift, or both together. Anything else,
                // e.g. Control|Alt, gives None.
                if (modifier == Keys.Control)
                {
                    return ModifierKeyState.Ctrl;
                }
                else if (modifier == Keys.Shift)
                {
                    return ModifierKeyState.Shift;
                }
                else if (modifier == (Keys.Shift | Keys.Control))
                {
                    return ModifierKeyState.Shift | ModifierKeyState.Ctrl;
                }
                else
                {
                    return ModifierKeyState.None;
                }
            }
            public ModifierKeyEventArgs(UserControlElement element, ModifierKeyState modifier) : base(element)
            {
                this.modifier = modifier;
            }
        }

        public class SelectedChangedEventArgs : ModifierKeyEventArgs
        {
            /// <summary>
            /// Names what triggered a selection change: a mouse button or a navigation key.
            /// </summary>
            public enum States
            {
                None,
                MouseButtonLeft,
                MouseButtonRight,
                ButtonUp,
                ButtonDown,
                ButtonEnter,
                ButtonBack
            }
            private bool selected;
            private States state;
            /// <summary>
            /// Items affected by the change, when the sender supplies them.
            /// </summary>
            private List<UserControlElementItemData> itemList;
            public bool Selected { get => selected; }
            public States State { get => state; }
            public List<UserControlElementItemData> Items { get => itemList; }

            public SelectedChangedEventArgs(UserControlElement element, bool selected, States state, ModifierKeyState modifier, List<UserControlElementItemData> itemList) : base(element, modifier)
            {
                this.selected = selected;
                this.state = state;
                this.itemList = itemList;
            }
            /// <summary>
            /// This overload starts with an empty list, so Items is not null for it.
            /// </summary>
            public SelectedChangedEventArgs(UserControlElement element, bool selected, States state, ModifierKeyState modifier) : base(element, modifier)
            {
                this.selected = selected;
                this.state = state;
                this.itemList = new List<UserControlElementItemData>();
            }
        }
        public class SelectedChangedAndDisabledEventArgs : SelectedChangedEventArgs
        {
            /// <summary>
            /// Adds no members; only its type tells receivers which kind of change occurred.
            /// </summary>
            public SelectedChangedAndDisabledEventArgs(UserControlElement element, bool selected, States state, ModifierKeyState modifier, List<UserControlElementItemData> itemList) : base(element, selected, state, modifier, itemList) { }
        }
        public class SelectedUpdatedEventArgs : SelectedChangedEventArgs
        {
            /// <summary>
            /// Adds no members; only its type differs from SelectedChangedEventArgs.
            /// </summary>
            public SelectedUpdatedEventArgs(UserControlElement element, bool selected, States state, ModifierKeyState modifier) : base(element, selected, state, modifier) { }
        }

        /// <summary>
        /// Clears the hover highlight and repaints at once with Refresh.
        /// </summary>
        public void ContextMenuStripChanged()
        {
            if (ItemData != null)
            {
                ItemData.Highlighted = false;
                Refresh();
            }
        }



        /// <summary>
        /// Item events
        /// </summary>
        public abstract class ItemEventArgs : ModifierKeyEventArgs
        {
            /// <summary>
            /// Index of the text or image item the event refers to within its own collection.
            /// </summary>
            private int index;
            public int Index { get => index; }
            public ItemEventArgs(UserControlElement element, int index, ModifierKeyState modifier) : base(element, modifier)
            {
                this.index = index;
            }
        }
        public class ItemClickedEventArgs : ItemEventArgs
        {
            /// <summary>
            /// Plain click notice; modifier is always None.
            /// </summary>
            public ItemClickedEventArgs(UserControlElement element, int index) : base(element, index, ModifierKeyState.None) { }
        }
        public class ItemMouseClickEventArgs : ItemEventArgs
        {
            /// <summary>
            /// Carries the raw mouse arguments with the clicked index and modifier.
            /// </summary>
            private MouseEventArgs mouseEventArgs;
            public MouseEventArgs MouseEventArgs { get => mouseEventArgs; }
            public ItemMouseClickEventArgs(UserControlElement element, int index, MouseEventArgs mouseEventArgs, ModifierKeyState modifier) : base(element, index, modifier)
            {
                this.mouseEventArgs = mouseEventArgs;

            }
        }
        public class ItemDoubleClickedEventArgs : ItemEventArgs
        {
            /// <summary>
            /// Double-click notice for the item at Index; modifier is None.
            /// </summary>
            public ItemDoubleClickedEventArgs(UserControlElement element, int index) : base(element, index, ModifierKeyState.None) { }
        }
        public class ImageItemClickedEventArgs : ItemEventArgs
        {
            /// <summary>
            /// Click notice for the image item at Index; modifier is None.
            /// </summary>
            public ImageItemClickedEventArgs(UserControlElement element, int index) : base(element, index, ModifierKeyState.None) { }
        }
        public class ImageItemDoubleClickedEventArgs : ItemEventArgs
        {
            /// <summary>
            /// Double-click notice for the image item at Index.
            /// </summary>
            public ImageItemDoubleClickedEventArgs(UserControlElement element, int index) : base(element, index, ModifierKeyState.None) { }
        }
        public class PropertyImageItemClickedEventArgs : ItemEventArgs
        {
            /// <summary>
            /// Extra string passed from ExecutePropertyImageItemClicked.
            /// </summary>
            private string data;
            public string Data { get => data; }
            internal PropertyImageItemClickedEventArgs(UserControlElement element, int index, string data) : base(element, index, ModifierKeyState.None)
            {
                this.data = data;
            }
        }



        public class TextItemTextBeforeChangeEventArgs : ItemEventArgs
        {
            /// <summary>
            /// EditText is writable, unlike the other argument fields here.
            /// </summary>
            private string editText;
            public string EditText { get => editText; set => editText = value; }
            internal TextItemTextBeforeChangeEventArgs(UserControlElement element, int index, string editText) : base(element, index, ModifierKeyState.None)
            {
                this.editText = editText;
            }
        }
        public class TextItemTextChangedEventArgs : ItemEventArgs
        {
            /// <summary>
            /// New and previous text of the text item at Index.
            /// </summary>
            private string text;
            private string oldText;
            public string Text { get => text; }
            public string OldText { get => oldText; }
            internal TextItemTextChangedEventArgs(UserControlElement element, int index, string text, string oldText) : base(element, index, ModifierKeyState.None)
            {
                this.text = text;
                this.oldText = oldText;
            }
        }
        public class TextItemEditAbortedEventArgs : ItemEventArgs
        {
            /// <summary>
            /// Carries only the element and the text item's index.
            /// </summary>
            internal TextItemEditAbortedEventArgs(UserControlElement element, int index) : base(element, index, ModifierKeyState.None)
            {
            }
        }
        public class TextItemMouseDoubleClickEventArgs : ItemEventArgs
        {
            /// <summary>
            /// Raw mouse arguments for a double click on the text item at Index.
            /// </summary>
            private MouseEventArgs mouseEventArgs;
            public MouseEventArgs MouseEventArgs { get => mouseEventArgs; }
            public TextItemMouseDoubleClickEventArgs(UserControlElement element, int index, MouseEventArgs mouseEventArgs, ModifierKeyState modifier) : base(element, index, modifier)
            {
                this.mouseEventArgs = mouseEventArgs;

            }
        }
        public class TextItemMouseClickEventArgs : ItemEventArgs
        {
            /// <summary>
            /// Raw mouse arguments for a click on the text item at Index.
            /// </summary>
            private MouseEventArgs mouseEventArgs;
            public MouseEventArgs MouseEventArgs { get => mouseEventArgs; }
            public TextItemMouseClickEventArgs(UserControlElement element, int index, MouseEventArgs mouseEventArgs, ModifierKeyState modifier) : base(element, index, modifier)
            {
                this.mouseEventArgs = mouseEventArgs;

            }
        }

        /// <summary>
        /// Drag Event Argument Classes
        /// </summary>
        public class DragFeedbackEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Count, image and text are writable for the callback; Effect is fixed at
            /// construction.
            /// </summary>
            private int itemsCount;
            private Bitmap image;
            private string text;
            private DragDropEffects effect;
            public int ItemsCount { get => itemsCount; set => itemsCount = value; }
            public Bitmap Image { get => image; set => image = value; }
            public string Text { get => text; set => text = value; }
            public DragDropEffects Effect { get => effect; }
            public DragFeedbackEventArgs(UserControlElement element, DragDropEffects effect) : base(element)
            {
                this.itemsCount = 0;
                this.text = "";
                this.effect = effect;
            }

        }
        public class DragStartEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Starts with no data and DragDropEffects.None; the callback fills both.
            /// </summary>
            private DragDropEffects allowedEffect;
            private IDataObject data;
            public IDataObject Data { get => data; set => data = value; }
            public DragDropEffects AllowedEffect { get => allowedEffect; set => allowedEffect = value; }
            public DragStartEventArgs(UserControlElement element) : base(element)
            {
                this.data = null;
                this.allowedEffect = DragDropEffects.None;
            }
        }
        public class DragEnterEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Data, allowed effects and key state for a drag entering the element.
            /// </summary>
            private DragDropEffects dragDropEffect;
            private DragDropEffects allowedEffect;
            private int keyState;
            private IDataObject data;
            public IDataObject Data { get => data; }
            public DragDropEffects DragDropEffect
            {
                get => dragDropEffect;
                // Accepts a value only when all its bits are in AllowedEffect, otherwise falls
                // back to None. Example: allowed Copy|Move, setting Link gives None and setting
                // Copy gives Copy.
                set
                {
                    if ((allowedEffect & value) == value)
                    {
                        dragDropEffect = value;
                    }
                    else
                    {
                        dragDropEffect = DragDropEffects.None;
                    }
                }
            }
            public DragDropEffects AllowedEffect { get => allowedEffect; }
            public int KeyState { get => keyState; set => keyState = value; }
            public DragEnterEventArgs(UserControlElement element, IDataObject data, DragDropEffects allowedEffect, int keyState) : base(element)
            {
                this.data = data;
                this.allowedEffect = allowedEffect;
                this.dragDropEffect = DragDropEffects.None;
                this.keyState = keyState;
            }

        }
        public class DragOverEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Same effect rule as DragEnterEventArgs, plus OverTime supplied by the sender.
            /// </summary>
            private DragDropEffects dragDropEffect;
            private DragDropEffects allowedEffect;
            private int keyState;
            private IDataObject data;
            private TimeSpan overTime;
            public IDataObject Data { get => data; }
            public DragDropEffects AllowedEffect { get => allowedEffect; }
            public DragDropEffects DragDropEffect
            {
                get => dragDropEffect;
                set
                {
                    // Accepts a value only when all its bits are within AllowedEffect; otherwise
                    // None.
                    if ((allowedEffect & value) == value)
                    {
                        dragDropEffect = value;
                    }
                    else
                    {
                        dragDropEffect = DragDropEffects.None;
                    }
                }
            }
            public TimeSpan OverTime { get => overTime; }


            public int KeyState { get => keyState; set => keyState = value; }
            public DragOverEventArgs(UserControlElement element, IDataObject data, DragDropEffects allowedEffect, int keyState, TimeSpan overTime) : base(element)
            {
                this.data = data;
                this.allowedEffect = allowedEffect;
                this.keyState = keyState;
                this.dragDropEffect = DragDropEffects.None;
                this.overTime = overTime;
            }

        }
        public class DragDropEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Data dropped on the element.
            /// </summary>
            private IDataObject data;
            public IDataObject Data { get => data; }
            public DragDropEventArgs(UserControlElement element, IDataObject data) : base(element)
            {
                this.data = data;

            }
        }
        public class DragLeaveEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Carries only the element.
            /// </summary>
            public DragLeaveEventArgs(UserControlElement element) : base(element) { }
        }

        public class UpdateControlArgs
        {
            /// <summary>
            /// Pending update state shared by SetItemData, hSplit_SplitterMoved and
            /// InternalUpdateControl.
            /// </summary>
            private bool dataItemChanged;
            private bool sizeChanged;
            private UserControlElementItemData itemData;
            public bool DataItemChanged { get => dataItemChanged; }
            public bool SizeChanged { get => sizeChanged; }
            public UserControlElementItemData ItemData { get => itemData; }

            internal void SetItemData(UserControlElementItemData itemData)
            {
                // Only a different object reference marks the data as changed; rebinding the same
                // object leaves the flag alone.
                if (this.itemData != itemData)
                {
                    SetItemDataChanged(true);
                    this.itemData = itemData;
                }
            }
            internal void SetItemDataChanged(bool dataItemChanged)
            {
                if (this.dataItemChanged != dataItemChanged)
                {
                    this.dataItemChanged = dataItemChanged;
                }
            }
            /// <summary>
            /// Overwritten on each call; InternalUpdateControl sets it from a size comparison
            /// before every pass.
            /// </summary>
            internal void SetSizeChanged(bool sizeChanged)
            {
                this.sizeChanged = sizeChanged;
            }

        }

        public class KeyDownEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Key code sent to the callback by KeyDownHandler.
            /// </summary>
            private Keys key;
            public Keys Key { get => key; }
            internal KeyDownEventArgs(UserControlElement element, Keys key) : base(element)
            {
                this.key = key;
            }
        }
        public enum ModifierKeyState
        {
            /// <summary>
            /// Implicit values None 0, Shift 1, Ctrl 2; the code combines Shift|Ctrl into 3 and
            /// tests bits with ModifierIsCtrl and ModifierIsShift.
            /// </summary>
            None,
            Shift,
            Ctrl,
        }
        public class ToolTipEventArgs : ElementCallbackArgs
        {
            /// <summary>
            /// Read live from the element's ToolTipItemData, not copied at construction.
            /// </summary>
            public UserControlElement.ToolTipData ToolTip { get => Element.ToolTipItemData; }
            public ToolTipEventArgs(UserControlElement element) : base(element) { }
        }

        /// <summary>
        /// Resets the tooltip, lets the callback fill it and returns the control it belongs to.
        /// </summary>
        public virtual Control FillToolTip(EventArgs e)
        {
            // Returns null without data or parent; otherwise returns this control whatever
            // Callback returns, and the hover handler shows the tooltip only if it then has data.
            if (ItemData != null)
            {
                ItemData.ToolTip.ResetToolTip();
                if (ItemData.ParentElement != null)
                {
                    ToolTipEventArgs eventArgs = new ToolTipEventArgs(ItemData.ParentElement);
                    Callback(eventArgs);
                    return this;
                }
            }
            return null;
        }
        /// <summary>
        /// Virtual hook called from OnIdle when the activation time is reached; selects the item
        /// right away by default.
        /// </summary>
        protected virtual void ProtectedActivateItem()
        {
            ItemData.SelectItemNow();
        }

        /// <summary>
        /// The arrow and page keys move the selection (ChgSelectionOnKeyDown) instead of the focus.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            // Only the key code is compared, so Shift+Down or Ctrl+PageUp also count as input
            // keys.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.PageUp:
                case Keys.PageDown:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Same activation test as OnIdle, but on losing focus a due activation is cleared without
        /// running.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            if (ItemData != null)
            {
                if (ItemData.ParentElement != null)
                {
                    if (Visible)
                    {
                        UserControlElement element = ItemData.ParentElement;

                        if (ItemData == element.GetActivateItemData() && element.GetActivateDateTime() <= DateTime.Now)
                        {
                            ItemData.ResetActivateItem();
                        }
                    }
                }
            }
            base.OnLostFocus(e);
        }

        #endregion


        #region UserControlElementItemData Event Routines
        /// <summary>
        /// Control Event Routines and base updates
        /// </summary>
        private void UserControlElementItem_MouseClick(object sender, MouseEventArgs e)
        {
            // Disabled items ignore clicks; a pending activation is restored first.
            if (ItemData == null || !ItemData.Enabled)
            {
                return;
            }
            if (ItemData.ParentElement != null)
            {
                ItemData.ParentElement.RestoreActivatedItem();
            }
            // A left click that ends a rectangle selection is not treated as a click on this item.
            if (e.Button == MouseButtons.Left && ItemData != null)
            {
                UserControlElement element = ItemData.ParentElement;
                if (element != null && element.IsRectangleSelecting)
                {
                    return;
                }
            }

            // Image items take precedence over text items, which take precedence over the plain
            // item area.
            if (EventOnItem(e))
            {
                if (EventOnImageItem(e, out int i))
                {
                    ImageItemMouseClick(i, e);
                }
                else if (EventOnTextItem(e, out int j))
                {
                    TextItemMouseClick(j, e);
                }
                else
                {
                    ItemMouseClick(e);
                }
            }
        }

        private void UserControlElementItem_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Same dispatch order as a single click, without activation restore or the rectangle
            // check.
            if (ItemData == null || !ItemData.Enabled)
            {
                return;
            }
            if (EventOnItem(e))
            {
                if (EventOnImageItem(e, out int i))
                {
                    ImageItemMouseDoubleClick(i, e);
                }
                else if (EventOnTextItem(e, out int j))
                {
                    TextItemMouseDoubleClick(j, e);
                }
                else
                {
                    ItemMouseDoubleClick(e);
                }
            }
        }

        private void UserControlElementItem_MouseDown(object sender, MouseEventArgs e)
        {
            // The position and activation restore are handled even for disabled items; only the
            // dispatch needs Enabled.
            if (ItemData == null)
            {
                return;
            }
            // Screen position kept for MouseMove, which hit-tests at the press point while the
            // left button is held.
            mouseDownPos = MousePosition;

            if (ItemData.ParentElement != null)
            {
                ItemData.ParentElement.RestoreActivatedItem();
            }
            if (ItemData.Enabled && EventOnItem(e))
            {
                // Clicking an item in EditMode restores it and disables the selected-item fallback
                // in EventOnTextItem.
                isTextItemOnItemEventEnabled = !ItemData.EditMode;
                if (!isTextItemOnItemEventEnabled)
                {
                    ItemData.RestoreItem(true);
                }
                if (EventOnImageItem(e, out int i))
                {
                    ImageItemMouseDown(i, e);
                }
                else if (EventOnTextItem(e, out int j))
                {
                    TextItemMouseDown(j, e);
                }
                else
                {
                    ItemMouseDown(e);
                }
            }
        }

        private void UserControlElementItem_MouseMove(object sender, MouseEventArgs e)
        {
            // Disabled items ignore movement.
            if (ItemData == null || !ItemData.Enabled)
            {
                return;
            }
            if (ItemData.MulitSelect && ItemData.ParentElement != null && ItemData.ParentElement.IsRectangleSelecting)
            {
                // Converts to the parent's coordinates by adding this control's offset. Example:
                // item at Left 0, Top 40 with the mouse at (10,5) gives (10,45).
                ItemData.ParentElement.RectangleSelection(new Point(e.X + Left, e.Y + Top));
                lastItem = null;
                return;
            }
            // Fake mouse location to MouseDownPos
            Point pt = e.Location;
            // While the left button is held, hit tests use the press point, so enter, move and
            // leave follow where the drag started.
            if (e.Button == MouseButtons.Left)
            {
                pt = PointToClient(MouseDownPos);
            }
            MouseEventArgs fakeArgs = new MouseEventArgs(e.Button, e.Clicks, pt.X, pt.Y, e.Delta);
            if (EventOnItem(fakeArgs))
            {
                if (EventOnImageItem(fakeArgs, out int i))
                {
                    // A change of item under the pointer raises leave for the old one and enter
                    // for the new; otherwise a move is sent.
                    if (lastItem != ItemData.GetImageItem(i))
                    {
                        EventOnLeaveItem(e);
                        ImageItemMouseEnter(i, e);
                    }
                    else
                    {
                        ImageItemMouseMove(i, e);
                    }
                    lastItem = ItemData.GetImageItem(i);
                }
                else if (EventOnTextItem(fakeArgs, out int j))
                {
                    UserControlElementItemData.TextItem textItem = ItemData.GetTextItem(j);
                    if (lastItem != textItem)
                    {
                        EventOnLeaveItem(e);
                        TextItemMouseEnter(j, e);
                    }
                    else
                    {
                        TextItemMouseMove(j, e);
                    }
                    lastItem = textItem;
                }
                else
                {
                    // Leaving every item area sends leave for the last one.
                    if (lastItem != null)
                    {
                        EventOnLeaveItem(e);
                    }
                    if (e.Button == MouseButtons.Left)
                    {
                        // A left drag on the blank area of an unselected multi-select item starts
                        // a rectangle selection instead of an item move.
                        if (ItemData.MulitSelect && ItemData.ParentElement != null)
                        {
                            if (!ItemData.ParentElement.IsRectangleSelecting)
                            {
                                if (!ItemData.Selected)
                                {
                                    ItemData.ParentElement.RectangleSelection(new Point(e.X + Left, e.Y + Top));
                                    lastItem = null;
                                    return;
                                }
                            }
                        }
                    }
                    // Plain area movement; no item is current any more.
                    ItemMouseMove(e);
                    lastItem = null;
                }
            }
        }

        /// <summary>
        /// Disabled items ignore release.
        /// </summary>
        private void UserControlElementItem_MouseUp(object sender, MouseEventArgs e)
        {
            if (ItemData == null || !ItemData.Enabled)
            {
                return;
            }
            if (ItemData.ParentElement != null)
            {
                // Any rectangle selection ends on release, before the item dispatch.
                ItemData.ParentElement.RectangleSelectionEnd();
            }
            if (EventOnItem(e))
            {
                if (EventOnImageItem(e, out int i))
                {
                    ImageItemMouseUp(i, e);
                }
                else if (EventOnTextItem(e, out int j))
                {
                    TextItemMouseUp(j, e);
                }
                else
                {
                    ItemMouseUp(e);
                }
            }
        }

        /// <summary>
        /// Highlight on enter is applied in ItemMouseEnter.
        /// </summary>
        private void UserControlElementItem_MouseEnter(object sender, EventArgs e)
        {
            ItemMouseEnter(e);
        }

        private void UserControlElementItem_MouseLeave(object sender, EventArgs e)
        {
            // Hidden before the leave hook so a tooltip does not stay after the pointer leaves.
            if (ItemData != null)
            {
                ItemData.ToolTip.Hide();
            }
            ItemMouseLeave(e);
        }

        private void UserControlElementItem_MouseHover(object sender, EventArgs e)
        {
            // Hover has no mouse arguments, so the current cursor position is converted and used.
            Point pt = PointToClient(MousePosition);
            if (ItemData != null && ItemData.ParentElement != null)
            {
                if (EventOnItem(pt))
                {
                    // Image hover is skipped during rectangle selection; the tooltip still runs.
                    if (!ItemData.ParentElement.IsRectangleSelecting)
                    {
                        MouseEventArgs fakeArgs = new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0);
                        if (EventOnImageItem(fakeArgs, out int i))
                        {
                            ImageItemMouseHover(i, fakeArgs);
                        }
                    }
                    Point pt1 = MousePosition;
                    if (ItemData.ToolTip != null)
                    {
                        // FillToolTip resets the tooltip and lets the callback fill it; it is
                        // shown at the screen position only if enabled and filled.
                        Control toolTipControl = FillToolTip(e);
                        if (ItemData.ToolTip.ShowToolTip && ItemData.ToolTip.HasData && toolTipControl != null)
                        {
                            ItemData.ToolTip.SetToolTip(toolTipControl, pt1);
                        }
                    }
                    ItemMouseHover(e);
                }
            }
        }

        private void UserControlElementItem_DragEnter(object sender, DragEventArgs e)
        {
            // Ignored without data or parent and while a rectangle selection runs.
            if (ItemData == null || ItemData.ParentElement == null || ItemData.ParentElement.IsRectangleSelecting)
            {
                return;
            }
            if (!ItemData.Enabled)
            {
                return;
            }
            // DraggedOver is set only when the drag point lies in the client area; the parent is
            // told about the drag either way.
            if (EventOnDragItem(e))
            {
                DraggedOver = true;
                ItemDragEnter(e);
                Invalidate();
            }
            ItemData.ParentElement.OnDragEvent(e);
        }

        private void UserControlElementItem_DragOver(object sender, DragEventArgs e)
        {
            if (ItemData == null || ItemData.ParentElement == null || ItemData.ParentElement.IsRectangleSelecting)
            {
                return;
            }
            // Only drags that entered through this item are forwarded.
            if (DraggedOver)
            {
                ItemDragOver(e);
                ItemData.ParentElement.OnDragEvent(e);
            }
        }

        private void UserControlElementItem_DragLeave(object sender, EventArgs e)
        {
            // Clears the drag state and repaints to remove the drag overlay.
            if (DraggedOver)
            {
                DraggedOver = false;
                ItemDragLeave(e);
                Invalidate();
            }
        }

        private void UserControlElementItem_DragDrop(object sender, DragEventArgs e)
        {
            if (ItemData == null || !ItemData.Enabled)
            {
                return;
            }
            // The drop is handled only for a drag that entered this item; the flag is cleared and
            // the overlay repainted away.
            if (DraggedOver)
            {
                DraggedOver = false;
                ItemDragDrop(e);
                Invalidate();
            }
        }

        private void UserControlElementItem_Leave(object sender, EventArgs e)
        {
            // Leaving the control restores any pending activated item on the parent.
            if (ItemData != null && ItemData.ParentElement != null)
            {
                ItemData.ParentElement.RestoreActivatedItem();
            }
        }

        private void UserControlElementItem_KeyUp(object sender, KeyEventArgs e)
        {
            // Disabled items ignore keys.
            if (ItemData == null || !ItemData.Enabled)
            {
                return;
            }
            if (ItemData.ParentElement != null)
            {
                // Called on every key release of an enabled item with a parent.
                ItemData.ParentElement.NavigateToItemIsNewChar();
            }
        }

        private void UserControlElementItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (ItemData == null || !ItemData.Enabled)
            {
                return;
            }
            // Guards against a nested KeyDown while one is in progress; the flag is cleared once
            // handling ends.
            if (!isDblClicked)
            {
                isDblClicked = true;
                // The callback handles the key first; only when it returns false does ItemKeyDown
                // apply the default selection move.
                if (!KeyDownHandler(e))
                {
                    ItemKeyDown(e);
                }
                isDblClicked = false;
            }
        }
        private bool KeyDownHandler(KeyEventArgs e)
        {
            // False without data or parent, so ItemKeyDown then runs.
            return ItemData != null && ItemData.ParentElement != null && Callback(new KeyDownEventArgs(ItemData.ParentElement, e.KeyCode));
        }

        /// <summary>
        /// Only the left button selects from the plain item area; right-click there leaves the
        /// selection unchanged.
        /// </summary>
        protected virtual void ItemMouseClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                SelectItem(e.Button, Control.ModifierKeys);
            }
        }

        protected virtual void ItemMouseDoubleClick(MouseEventArgs e)
        {
        }

        protected virtual void ItemMouseDown(MouseEventArgs e)
        {
        }

        protected virtual void ItemMouseMove(MouseEventArgs e)
        {
        }

        protected virtual void ItemMouseUp(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Hover highlight is applied only to unselected items and repainted at once.
        /// </summary>
        protected virtual void ItemMouseEnter(EventArgs e)
        {
            if (ItemData != null && !ItemData.Selected)
            {
                ItemData.Highlighted = true;
                Refresh();
            }
        }
        protected virtual void ItemMouseHover(EventArgs e)
        {
        }
        /// <summary>
        /// Removes the hover highlight from unselected items; selected items keep their state.
        /// </summary>
        protected virtual void ItemMouseLeave(EventArgs e)
        {
            if (ItemData != null && !ItemData.Selected)
            {
                ItemData.Highlighted = false;
                Refresh();
            }
        }
        /// <summary>
        /// Default key handling: the data object moves the selection.
        /// </summary>
        protected virtual void ItemKeyDown(KeyEventArgs e)
        {
            if (ItemData != null)
            {
                ItemData.ChgSelectionOnKeyDown(e);
            }
        }

        protected virtual void ItemDragEnter(DragEventArgs e)
        {
        }

        protected virtual void ItemDragOver(DragEventArgs e)
        {
        }

        protected virtual void ItemDragDrop(DragEventArgs e)
        {
        }

        protected virtual void ItemDragLeave(System.EventArgs e)
        {
        }


        #region itemtype Mouse Event

        /// <summary>
        /// Selects for any button, unlike ItemMouseClick, which reacts to the left button only.
        /// </summary>
        protected virtual void TextItemMouseClick(int index, MouseEventArgs e)
        {
            SelectItem(e.Button, Control.ModifierKeys);
        }

        protected virtual void TextItemMouseDoubleClick(int index, MouseEventArgs e)
        {
        }

        protected virtual void TextItemMouseDown(int index, MouseEventArgs e)
        {
        }

        protected virtual void TextItemMouseMove(int index, MouseEventArgs e)
        {
        }

        protected virtual void TextItemMouseUp(int index, MouseEventArgs e)
        {
        }

        protected virtual void TextItemMouseLeave(int index, MouseEventArgs e)
        {
        }

        protected virtual void TextItemMouseEnter(int index, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Image clicks select like text clicks, for any button.
        /// </summary>
        protected virtual void ImageItemMouseClick(int index, MouseEventArgs e)
        {
            SelectItem(e.Button, Control.ModifierKeys);
        }

        protected virtual void ImageItemMouseDoubleClick(int index, MouseEventArgs e)
        {
        }

        protected virtual void ImageItemMouseDown(int index, MouseEventArgs e)
        {
        }

        protected virtual void ImageItemMouseMove(int index, MouseEventArgs e)
        {
        }

        protected virtual void ImageItemMouseUp(int index, MouseEventArgs e)
        {
        }

        protected virtual void ImageItemMouseEnter(int index, MouseEventArgs e)
        {
        }

        protected virtual void ImageItemMouseLeave(int index, MouseEventArgs e)
        {
        }

        protected virtual void ImageItemMouseHover(int index, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Hit test against the client rectangle for a point in client coordinates.
        /// </summary>
        private bool EventOnItem(Point position)
        {
            return this.ClientRectangle.Contains(position.X, position.Y);
        }
        /// <summary>
        /// Same client-rectangle test for mouse arguments.
        /// </summary>
        private bool EventOnItem(MouseEventArgs e)
        {
            return this.ClientRectangle.Contains(e.Location);

        }

        /// <summary>
        ///  Check if the mouse is over an item
        /// </summary>
        private bool EventOnTextItem(MouseEventArgs e, out int index)
        {
            // Returns the first text item whose rectangle contains the point. A selected item with
            // text also maps a miss to item 0, unless the last mouse down found it in EditMode.
            index = -1;
            for (int i = 0; i < ItemData.TextCount; i++)
            {
                if (ItemData.GetTextItem(i).Rect.Contains(e.X, e.Y))
                {
                    index = i;
                    return true;
                }
            }
            if (ItemData.Selected && ItemData.TextCount > 0 && isTextItemOnItemEventEnabled)
            {
                index = 0;
                return true;
            }
            return false;
        }
        private bool EventOnImageItem(MouseEventArgs e, out int index)
        {
            // Returns the first image item whose rectangle contains the point, or -1 and false.
            index = -1;
            for (int i = 0; i < ItemData.ImageCount; i++)
            {
                if (ItemData.GetImageItem(i).Rect.Contains(e.X, e.Y))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Private variables for item event routines
        /// </summary>
        private UserControlElementItemData.ItemBase lastItem;

        /// <summary>
        /// Raise the leave event for the item the mouse was last over
        /// </summary>
        public int EventOnLeaveItem(System.Windows.Forms.MouseEventArgs e)
        {
            // Sends leave for the item the pointer was last over and returns its index; -1 when
            // there was none or the item is no longer in the data.
            int index = -1;

            if (lastItem != null)
            {
                if (lastItem is UserControlElementItemData.TextItem)
                {
                    index = ItemData.GetTextItemIndex((UserControlElementItemData.TextItem)lastItem);
                    if (index > -1)
                    {
                        TextItemMouseLeave(index, e);
                    }
                }
                else if (lastItem is UserControlElementItemData.ImageItem)
                {
                    index = ItemData.GetImageItemIndex((UserControlElementItemData.ImageItem)lastItem);
                    if (index > -1)
                    {
                        ImageItemMouseLeave(index, e);
                    }
                }
            }
            return index;
        }

        private bool EventOnDragItem(System.Windows.Forms.DragEventArgs e)
        {
            // Drag coordinates are screen coordinates, so they are converted before the client
            // test.
            Point pt = this.PointToClient(new Point(e.X, e.Y));
            return this.ClientRectangle.Contains(pt.X, pt.Y);
        }


        #endregion

        #endregion

        /// <summary>
        /// Wires the control's own mouse, key, drag, leave and resize events to the handlers above.
        /// The designer size 150×117 is replaced by ItemData's size on the first update.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // UserControlElementItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "UserControlElementItem";
            this.Size = new System.Drawing.Size(150, 117);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.UserControlElementItem_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.UserControlElementItem_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.UserControlElementItem_DragOver);
            this.DragLeave += new System.EventHandler(this.UserControlElementItem_DragLeave);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UserControlElementItem_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UserControlElementItem_KeyUp);
            this.Leave += new System.EventHandler(this.UserControlElementItem_Leave);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.UserControlElementItem_MouseClick);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.UserControlElementItem_MouseDoubleClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.UserControlElementItem_MouseDown);
            this.MouseEnter += new System.EventHandler(this.UserControlElementItem_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.UserControlElementItem_MouseLeave);
            this.MouseHover += new System.EventHandler(this.UserControlElementItem_MouseHover);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.UserControlElementItem_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.UserControlElementItem_MouseUp);
            this.Resize += new System.EventHandler(this.UserControlBase_Resize);
            this.ResumeLayout(false);
        }
    }
}
