/*
 * Binds a combo box to a FieldBase value and paints its own text and arrow. A Bind overload picks
 * the mode: free text, editable with suggestions from a FieldBase list, or a fixed keyed list
 * whose shown items map to KeyField values that are written back. User changes flow back through
 * the TextChanged and SelectedIndexChanged handlers, which do nothing while the updating flag
 * marks a programmatic load. In DropDown style the native edit box is found by handle, given the
 * control's font, shown on focus or click and hidden on leave, and OnPaint draws the text whenever
 * it is hidden.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using System;
using System.Collections.Generic;

using utilUI;
using utilUIDotNet.UserControls;
using CutilDotNet.Util;

namespace utilUIDotNet.Controls
{
    [ToolboxItem(true)]
    public partial class ControlComboBox : ComboBox
    {
        /// <summary>
        /// Bound value: read by LoadData and the Bind overloads, written by the change handlers.
        /// </summary>
        private FieldBase fieldBase;
        private List<FieldBase> fieldBaseList;
        /// <summary>
        /// Filled in the same order as Items by the keyed Bind, which lets SelectedIndex pick the
        /// matching KeyField.
        /// </summary>
        private List<FieldKeyItem> fieldKeyItemList;

        private StringFormat stringFormat;
        /// <summary>
        /// True while code sets Text, SelectedIndex or ItemHeight. The change handlers ignore
        /// events in that window, and in auto-height mode the ItemHeight setter accepts values only
        /// then.
        /// </summary>
        private bool updating;

        /// <summary>
        /// Width of the arrow zone on the right. The text rectangle stops before it and the
        /// triangle is centred in it: with an offset of 18, the centre is 9 pixels from the right
        /// edge.
        /// </summary>
        private int arrowOffset;
        private int arrowHalfSize;

        private bool useItalicItem;
        /// <summary>
        /// Compared with SelectedIndex and the drawn item's index. The default of -1 equals the
        /// no-selection index, so with UseItalicItem on, an empty selection is drawn in italic.
        /// </summary>
        private int italicItem;

        private bool autoCalcItemHeight;

        /// <summary>
        /// Created lazily by SetFontBrush and recoloured on each paint instead of being recreated.
        /// </summary>
        private SolidBrush fontBrush;

        /// <summary>
        /// Native edit child, found at construction and again on each style change. It is zero when
        /// the combo has no edit box.
        /// </summary>
        private IntPtr editTextBoxControl;
        /// <summary>
        /// GDI font handle last given to the edit box. This control owns it and deletes it when it
        /// is replaced or in Dispose.
        /// </summary>
        private IntPtr editTextBoxFont;
        /// <summary>
        /// OnPaint draws the text itself only while this is false; OnClientSizeChanged resizes the
        /// edit box again only while it is true.
        /// </summary>
        private bool isEditTextBoxVisible;

        #region Public Properties...
        /// <summary>
        /// When true, the Font setter derives the item height and outside ItemHeight assignments
        /// are ignored.
        /// </summary>
        [Description("Calculate ItemHeight by Font"), DefaultValue(true)]
        public bool AutoCalcItemHeight
        {
            get { return autoCalcItemHeight; }
            set { this.autoCalcItemHeight = value; }
        }
        public new bool ReadOnly
        {
            get { return !this.Enabled; }
            set { this.Enabled = !value; }
        }

        public new Font Font
        {
            get { return base.Font; }
            set {
                // Example: a font whose "Qq" measures 15 pixels high sets ItemHeight to 15. The
                // updating flag around it lets the guarded setter accept the value.
                if (this.autoCalcItemHeight && base.Font != value)
                {
                    int height = this.CalculateHeight(value);
                    if (height > 0)
                    {
                        this.updating = true;
                        this.ItemHeight = height;
                        this.updating = false;
                    }
                }
                base.Font = value;
            }
        }

        public new int ItemHeight
        {
            get { return base.ItemHeight; }
            // Zero or negative values are always dropped.
            set { if (value > 0)
                {
                    if (this.autoCalcItemHeight)
                    {
                        if (this.updating) { base.ItemHeight = value; }
                    }
                    else
                    {
                        base.ItemHeight = value;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only here; InitializeComponent fixes it to OwnerDrawVariable so that OnMeasureItem
        /// and OnDrawItem run.
        /// </summary>
        [DefaultValue(DrawMode.OwnerDrawVariable)]
        public new DrawMode DrawMode
        {
            get { return base.DrawMode; }
        }

        public bool UseItalicItem
        {
            get { return this.useItalicItem; }
            set { this.useItalicItem = value; }
        }

        public int ItalicItem
        {
            get { return this.italicItem; }
            set { this.italicItem = value; }
        }

        protected Brush FontBrush
        {
            get { return this.fontBrush; }
        }
        #endregion

        public ControlComboBox() : base()
        {
            base.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            // Font goes through the overriding setter, so the item height is calculated before
            // InitializeComponent.
            this.Font = Fonts.DefaultFont;
            this.isEditTextBoxVisible = false;
            this.fontBrush = null;
            this.italicItem = -1;
            InitializeComponent();

            this.fieldBase = null;
            this.fieldBaseList = null;
            this.fieldKeyItemList = null;
            this.updating = false;

            this.arrowOffset = DpiScale.ScaledValue(18);
            this.arrowHalfSize = DpiScale.ScaledValue(4);

            this.stringFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
            this.stringFormat.LineAlignment = StringAlignment.Center;
            this.stringFormat.Alignment = StringAlignment.Near;

            this.autoCalcItemHeight = true;
            this.useItalicItem = false;

            // The drop-down starts at the control width; OnMeasureItem only ever widens it.
            this.DropDownWidth = this.Width;

            API.ComboBoxInfo info = new API.ComboBoxInfo();
            // GetComboBoxInfo needs cbSize filled in first. Reading this.Handle creates the window
            // if it does not exist yet, so the edit child can be found.
            info.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(info);
            API.GetComboBoxInfo(this.Handle, ref info);
            this.editTextBoxControl = info.hwndEdit;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (fontBrush != null) { fontBrush.Dispose(); }
                if (stringFormat != null) { stringFormat.Dispose(); }
            }
            if (disposing && (this.components != null)) { this.components.Dispose(); }
            base.Dispose(disposing);
            // The edit box font is deleted after base.Dispose, even when disposing is false.
            if (editTextBoxFont != IntPtr.Zero) { API.DeleteObject(editTextBoxFont); editTextBoxFont = IntPtr.Zero; }
        }

        /// <summary>
        /// Free-text mode: no list, so LoadData just copies DisplayValue into Text.
        /// </summary>
        public void Bind(FieldString fieldString)
        {
            this.updating = true;
            this.Enabled = true;
            this.fieldBase = fieldString;
            this.fieldBaseList = null;
            this.fieldKeyItemList = null;
            LoadData();
            this.updating = false;
        }

        /// <summary>
        /// Editable mode: the list offers suggestions, and Text is set to the bound value even when
        /// that value is not in the list.
        /// </summary>
        public void Bind(FieldBase fieldBase, List<FieldBase> fieldBaseList)
        {
            this.updating = true;
            this.Enabled = true;
            this.fieldBase = fieldBase;
            this.fieldBaseList = fieldBaseList;
            this.fieldKeyItemList = null;

            this.Items.Clear();
            this.DropDownStyle = ComboBoxStyle.DropDown;
            this.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.AutoCompleteCustomSource.Clear();

            if (this.fieldBaseList != null)
            {
                for (int i = 0; i < this.fieldBaseList.Count; i++)
                {
                    this.Items.Add(this.fieldBaseList[i].DisplayValue);
                    this.AutoCompleteCustomSource.Add(this.fieldBaseList[i].DisplayValue);
                }
            }
            this.Text = this.fieldBase.DisplayValue;
            this.updating = false;
        }

        /// <summary>
        /// Items are matched on their KeyField display value. When several match, the last one
        /// stays selected, and no match leaves nothing selected.
        /// </summary>
        public void Bind(FieldBase fieldBase, List<FieldKeyItem> fieldKeyItemList)
        {
            bool found = false;
            this.updating = true;
            this.Enabled = true;
            this.fieldBase = fieldBase;
            this.fieldBaseList = null;
            this.fieldKeyItemList = fieldKeyItemList;

            this.Items.Clear();
            // DropDownList lets the user choose only listed items.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.AutoCompleteMode = AutoCompleteMode.SuggestAppend;

            if (fieldKeyItemList != null)
            {
                for (int i = 0; i < fieldKeyItemList.Count; i++)
                {
                    this.Items.Add(fieldKeyItemList[i].FieldBase.DisplayValue);
                    // The bound value holds the key while the list shows FieldBase display values.
                    // For example, a bound "2" selects the item whose KeyField is "2" and shows
                    // its label.
                    if (fieldKeyItemList[i].KeyField.DisplayValue == fieldBase.DisplayValue)
                    {
                        this.SelectedIndex = i;
                        found = true;
                    }
                }
            }
            if (!found) { this.SelectedIndex = -1; }
            this.updating = false;
        }

        /// <summary>
        /// Refreshes the control from the bound value using the mode set by the last Bind; it does
        /// nothing while no field is bound.
        /// </summary>
        public void LoadData()
        {
            bool found = false;
            this.updating = true;
            if (fieldBase != null)
            {
                if (fieldKeyItemList == null)
                {
                    this.Text = this.fieldBase.DisplayValue;
                }
                else
                {
                    for (int i = 0; i < fieldKeyItemList.Count; i++)
                    {
                        if (fieldKeyItemList[i].KeyField.DisplayValue == this.fieldBase.DisplayValue)
                        {
                            this.SelectedIndex = i;
                            found = true;
                        }
                    }
                    if (!found) { this.SelectedIndex = -1; }
                }
            }
            this.updating = false;
        }

        public void SetOptions(List<string> options)
        {
            this.updating = true;
            this.Items.Clear();
            // Replaces only the items; the bound field and the keyed list are left unchanged.
            this.Items.AddRange(options.ToArray());
            this.updating = false;
        }

        public void Disable()
        {
            this.Enabled = false;
        }

        internal int CalculateHeight(Font font)
        {
            int itemHeight = 0;
            if (font != null)
            {
                using (Graphics g = this.CreateGraphics())
                {
                    // "Qq" covers both a capital height and a descender. A null font returns 0,
                    // which the Font setter treats as leaving the height unchanged.
                    itemHeight = g.MeasureString("Qq", font).ToSize().Height;
                }
            }
            return itemHeight;
        }

        protected void SetFontBrush(Color color)
        {
            // Color.Empty is mapped to Transparent so the brush always gets a concrete colour.
            if (color == Color.Empty) { color = Color.Transparent; }
            if (this.fontBrush == null) {
                fontBrush = new SolidBrush(color);
            } else if (fontBrush.Color != color) {
                fontBrush.Color = color;
            }
        }

        private void DropDownTextBoxSetFont()
        {
            // Works only in DropDown style and only when an edit box exists.
            if (this.DropDownStyle != System.Windows.Forms.ComboBoxStyle.DropDown
                || this.editTextBoxControl == IntPtr.Zero)
            { return; }

            // http://bytes.com/topic/c-sharp/answers/478087-how-get-set-font-size-textbox-within-combobox-winform
            IntPtr hFont = this.Font.ToHfont();
            API.SendMessage(this.editTextBoxControl, 0x30, hFont.ToInt32(), 1);
            // The edit box now uses the new font, so the one it had before is deleted.
            if (this.editTextBoxFont != IntPtr.Zero && this.editTextBoxFont != hFont) { API.DeleteObject(this.editTextBoxFont); }
            this.editTextBoxFont = hFont;
            // After the font changes, the edit box stays hidden until focus or a click shows it
            // again.
            this.DropDownTextBoxVisible(false);
        }

        private void DropDownTextBoxVisible(bool visible)
        {
            if (this.DropDownStyle != System.Windows.Forms.ComboBoxStyle.DropDown) { return; }

            if (this.editTextBoxControl != IntPtr.Zero)
            {
                API.RECT comboBoxEditRect;
                API.GetWindowRect(this.editTextBoxControl, out comboBoxEditRect);
                // Height becomes ItemHeight - 2, for example 13 for an item height of 15. If the
                // window has zero width, the width falls back to Width - arrowOffset, for example
                // 121 - 18 = 103.
                comboBoxEditRect.bottom = comboBoxEditRect.top + (this.ItemHeight - 2);
                if (comboBoxEditRect.Width == 0) { comboBoxEditRect.right = comboBoxEditRect.left + (this.Width - this.arrowOffset); }
                uint extraSetPos = (uint)((visible) ? API.SWP_SHOWWINDOW : API.SWP_HIDEWINDOW); // Visible or Hide
                // Only the size changes; SWP_NOMOVE and SWP_NOZORDER keep its position and
                // stacking.
                API.SetWindowPos(this.editTextBoxControl, IntPtr.Zero, 0, 0, comboBoxEditRect.Width, comboBoxEditRect.Height, API.SWP_NOMOVE | API.SWP_NOZORDER | extraSetPos);
                this.isEditTextBoxVisible = visible;
            }

            // Refresh Cursor to right
            if (this.Focused) { this.Cursor = System.Windows.Forms.Cursor.Current; }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
        }

        /// <summary>
        /// Returns a downward-pointing triangle. Example: a 121x19 client area with offset 18 and
        /// half size 4 gives centre (112, 9) and points (108,9), (116,9) and (112,13).
        /// </summary>
        public Point[] GetTriangle()
        {
            Point center = new Point(this.ClientRectangle.Right - (this.arrowOffset / 2), this.ClientRectangle.Height / 2);
            return new[]
            {
                new Point(center.X - this.arrowHalfSize, center.Y),
                new Point(center.X + this.arrowHalfSize, center.Y),
                new Point(center.X, center.Y + this.arrowHalfSize)
            };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The arrow is drawn only when enabled and not in Simple style.
            if (this.Enabled && this.DropDownStyle != ComboBoxStyle.Simple)
            {
                e.Graphics.FillPolygon(System.Drawing.Brushes.Gray, GetTriangle());
            }

            if (this.isEditTextBoxVisible == false || this.DropDownStyle != ComboBoxStyle.DropDown)
            {
                Color color = Colors.DefaultTextColor;
                // With UseItalicItem on, the text is drawn in the disabled colour whichever item
                // is shown, not only the italic one.
                if (!this.Enabled || useItalicItem) { color = Colors.DisabledTextColor; }
                SetFontBrush(color);

                Rectangle rect = this.ClientRectangle;
                // Replaces the client rectangle: it starts 1 pixel in and ends before the arrow
                // zone.
                rect = new Rectangle(1, 0, this.Width - this.arrowOffset, this.Height);

                e.Graphics.TextRenderingHint = Fonts.TextRenderingHint;
                if (this.useItalicItem && this.italicItem == this.SelectedIndex)
                {
                    e.Graphics.DrawString(this.Text, Fonts.ItalicFont, this.fontBrush, rect, this.stringFormat);
                }
                else
                {
                    e.Graphics.DrawString(this.Text, this.Font, this.fontBrush, rect, this.stringFormat);
                }
            }
            base.OnPaint(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);

            // The edit part and indexes past the list are drawn by no one here; other items are
            // drawn only when the index is -1 or the list is open.
            if (e.Index >= this.Items.Count || e.State == DrawItemState.ComboBoxEdit)
            {
                // Item Out of Index or Editing Box
                return;
            }
            else if (e.Index == -1 || this.DroppedDown)
            {
                // Item Painting
                String stext = null;
                Rectangle parentBounds = e.Bounds;

                if ((e.State & DrawItemState.None) == 0) { e.Graphics.FillRectangle(System.Drawing.Brushes.White, parentBounds); }
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    using (var brush = new SolidBrush(Colors.Highlight.OnOver))
                    {
                        e.Graphics.FillRectangle(brush, 0, parentBounds.Y, parentBounds.Width, parentBounds.Height);
                    }
                }

                // Index -1 stands for the closed control, so the current Text is drawn.
                if (e.Index == -1) { stext = this.Text; }
                else { stext = (string)this.Items[e.Index]; }

                // FontColor
                this.SetFontBrush(Colors.DefaultTextColor);
                e.Graphics.TextRenderingHint = Fonts.TextRenderingHint;

                if (this.useItalicItem && this.italicItem == e.Index)
                {
                    e.Graphics.DrawString(stext, Fonts.ItalicFont, this.FontBrush, parentBounds, this.stringFormat);
                }
                else
                {
                    e.Graphics.DrawString(stext, this.Font, this.FontBrush, parentBounds, this.stringFormat);
                }
            }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            if (e.Index == -1 || e.Index >= this.Items.Count) { return; }
            e.ItemHeight = this.ItemHeight;
            // An extra "l" adds a little slack to the measured width; any item wider than the
            // drop-down widens it.
            e.ItemWidth = e.Graphics.MeasureString(this.Items[e.Index]?.ToString() + "l", this.Font).ToSize().Width;
            if (e.ItemWidth > DropDownWidth) { DropDownWidth = e.ItemWidth; }
            base.OnMeasureItem(e);
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
        }

        private void ControlComboBox_TextChanged(object sender, System.EventArgs e)
        {
            if (this.updating == false && this.fieldBase != null)
            {
                // Copies typed text into the bound field in every mode.
                this.fieldBase.DisplayValue = this.Text;
            }
        }

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
        }

        private void ControlComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.updating == false && this.fieldBase != null)
            {
                if (this.fieldKeyItemList == null)
                {
                    this.fieldBase.DisplayValue = this.Text;
                }
                else if (this.SelectedIndex >= 0 && SelectedIndex < fieldKeyItemList.Count)
                {
                    // Keyed mode writes the KeyField of the chosen row, and an index outside the
                    // list clears the field to an empty string.
                    this.fieldBase.DisplayValue = fieldKeyItemList[this.SelectedIndex].KeyField.DisplayValue;
                }
                else
                {
                    this.fieldBase.DisplayValue = "";
                }
            }
        }

        private void ControlComboBox_DropDownStyleChanged(object sender, System.EventArgs e)
        {
            // The style change makes a new edit box.
            API.ComboBoxInfo info = new API.ComboBoxInfo();
            info.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(info);
            API.GetComboBoxInfo(this.Handle, ref info);
            // After a style change the edit child is looked up again; it is zero when the new
            // style has none.
            this.editTextBoxControl = info.hwndEdit;
            if (this.DropDownStyle == ComboBoxStyle.DropDown && this.DrawMode != DrawMode.Normal)
            {
                this.DropDownTextBoxSetFont();
            }
        }

        private void ControlComboBox_VisibleChanged(object sender, System.EventArgs e)
        {
            if (this.Visible && this.DropDownStyle == ComboBoxStyle.DropDown && this.DrawMode != DrawMode.Normal)
            {
                this.DropDownTextBoxSetFont();
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Tab counts as an input key, so it reaches the control instead of being used for
            // focus navigation.
            if (keyData == Keys.Tab) { return true; }
            return base.IsInputKey(keyData);
        }

        protected override void OnEnter(System.EventArgs e)
        {
            // Shows the edit box on entering the control; OnLeave and OnLostFocus hide it again.
            this.DropDownTextBoxVisible(true);
            base.OnEnter(e);
        }

        protected override void OnLeave(System.EventArgs e)
        {
            this.DropDownTextBoxVisible(false);
            base.OnLeave(e);
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            this.DropDownTextBoxVisible(false);
            base.OnLostFocus(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // A click shows the edit box only while the list is closed.
            if (this.DroppedDown == false) { this.DropDownTextBoxVisible(true); }
            base.OnMouseClick(e);
        }

        protected override void OnClientSizeChanged(System.EventArgs e)
        {
            if (this.isEditTextBoxVisible)
            {
                // A shown edit box is sized again to follow the new control size.
                this.DropDownTextBoxVisible(true);
            }
            base.OnClientSizeChanged(e);
        }
    }
}
