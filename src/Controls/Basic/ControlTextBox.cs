/*
 * Shows a FieldBase's DisplayValue, copying it in on Bind or LoadData and writing every text
 * change back to it. Text and Multiline are hidden with new so callers exchange text with '\n'
 * breaks while the underlying box holds '\r\n', and multiline mode turns on both scroll bars.
 * BackColor is hidden too: the requested color is remembered, and UpdateBackColor swaps in an
 * inactive color while the box is read-only or, with EditableOnFocus, unfocused. Focus events
 * rerun that check, and hovering shows a tooltip once a non-empty TooltipText has been set.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CutilDotNet.Translation;
using CutilDotNet.Util;
using utilUI;
using utilUIDotNet.UserControls;

namespace utilUIDotNet.Controls.Basic
{
    public class ControlTextBox : TextBox
    {
        /// <summary>
        /// Null until Bind is called; until then text changes are not written anywhere.
        /// </summary>
        private FieldBase fieldBase;

        private ToolTip tooltip;
        /// <summary>
        /// Starts empty; the ToolTip object is created the first time a non-empty text is set.
        /// </summary>
        private string tooltipText;

        private bool editableOnFocus;
        /// <summary>
        /// Color requested by callers, restored by UpdateBackColor whenever the inactive color does
        /// not apply.
        /// </summary>
        private System.Drawing.Color bkgroundColor;
        private System.ComponentModel.IContainer components;

        [Browsable(true)]
        [Category("Design")]
        [Description("Tooltip Text.")]
        public string TooltipText
        {
            get
            {
                return this.tooltipText;
            }
            set
            {
                this.tooltipText = value;
                // The ToolTip is created once and kept even if the text is later cleared.
                if (this.tooltipText.Length > 0 && this.tooltip == null)
                {
                    this.tooltip = new ToolTip();
                }
            }
        }

        public ControlTextBox()
        {
            this.Font = Fonts.DefaultFont;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);

            this.InitializeComponent();

            this.Text = "";
            this.tooltipText = "";
            this.tooltip = null;

            this.editableOnFocus = false;

            // At this point the stored color is still Color.Empty, so the base color is reset to
            // its default, which the next statement then records as the color to restore.
            UpdateBackColor();
            this.bkgroundColor = base.BackColor;

            // These handlers only act when EditableOnFocus is on; TextChanged and MouseHover are
            // wired in InitializeComponent.
            this.GotFocus += new EventHandler(ControlTextBox_GotFocus);
            this.LostFocus += new EventHandler(ControlTextBox_LostFocus);
        }

        public FieldBase FieldBase
        {
            get { return this.fieldBase; }
        }

        /// <summary>
        /// Replaces any earlier binding and loads the field's value at once; if that changes the
        /// text, TextChanged writes the same value back to the field.
        /// </summary>
        public void Bind(FieldBase fieldBase)
        {
            this.fieldBase = fieldBase;
            this.LoadData();
        }
        public void LoadData()
        {
            if (fieldBase != null)
            {
                this.Text = fieldBase.DisplayValue;
            }
        }

        /// <summary>
        /// Because this hides rather than overrides, code holding the box as a TextBox or Control
        /// sees the raw text. In multiline mode 'a\nb' is stored as 'a\r\nb' and read back as
        /// 'a\nb'.
        /// </summary>
        public new string Text
        {
            get
            {
                if (base.Multiline)
                {
                    return base.Text.Replace("\r\n", "\n");
                }
                return base.Text;
            }
            set
            {
                if (base.Multiline)
                {
                    base.Text = value.Replace("\n", "\r\n");
                }
                else
                {
                    base.Text = value;
                }
            }
        }

        [Browsable(true)]
        [Category("Design")]
        [Description("If control is a SearchField.")]
        [DefaultValue(false)]
        public bool SearchField
        {
            // Has no getter, and setting false leaves an existing cue banner in place. Reading
            // Handle creates the window handle if it does not exist yet.
            set
            {
                if (value == true)
                {
                    API.SetCueBanner(this.Handle, TrtMsg.Get(TrtMsg.Group.Util, 2136, "Suche..."));
                }
            }
        }

        public void Enable()
        {
            this.Enabled = true;
        }
        /// <summary>
        /// Clearing the text raises TextChanged, which also blanks a bound field's DisplayValue.
        /// </summary>
        public void Disable()
        {
            this.Enabled = false;
            Text = "";
        }

        /// <summary>
        /// Hidden with new; switching it on or off also sets the scroll bars to both or none.
        /// </summary>
        public new bool Multiline
        {
            get
            {
                return base.Multiline;
            }
            set
            {
                base.Multiline = value;

                if (value == true)
                {
                    ScrollBars = ScrollBars.Both;
                }
                else
                {
                    ScrollBars = ScrollBars.None;
                }
            }
        }

        public new System.Drawing.Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            // Applies the color at once, even on a read-only box, until UpdateBackColor runs
            // again.
            set
            {
                this.bkgroundColor = value;
                base.BackColor = value;
            }
        }

        public void UpdateBackColor()
        {
            // Nothing in this class reruns this check when ReadOnly changes, so callers toggling
            // ReadOnly need to call it themselves.
            if (this.ReadOnly || (editableOnFocus && !this.Focused))
            {
                base.BackColor = Colors.InActiveManagerBackground;
            }
            else
            {
                base.BackColor = this.bkgroundColor;
            }
        }

        public bool EditableOnFocus
        {
            get
            {
                return this.editableOnFocus;
            }
            set
            {
                if (editableOnFocus != value)
                {
                    this.editableOnFocus = value;
                    UpdateBackColor();
                }
            }
        }

        /// <summary>
        /// Pushes each edit into the bound field using the '\n'-normalized Text.
        /// </summary>
        private void ControlTextBox_TextChanged(object sender, System.EventArgs e)
        {
            if (this.fieldBase != null)
            {
                this.fieldBase.DisplayValue = this.Text;
            }
        }
        private void ControlTextBox_MouseHover(object sender, System.EventArgs e)
        {
            // Each hover reassigns the current text, so a changed TooltipText is shown on the next
            // hover.
            if (this.tooltip != null && this.tooltipText.Length > 0)
            {
                this.tooltip.SetToolTip(this, this.tooltipText);
            }
        }
        private void ControlTextBox_GotFocus(object sender, System.EventArgs e)
        {
            if (this.editableOnFocus)
            {
                UpdateBackColor();
            }
        }
        private void ControlTextBox_LostFocus(object sender, System.EventArgs e)
        {
            if (this.editableOnFocus)
            {
                UpdateBackColor();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The tooltip is not part of components, so it is disposed separately.
                this.tooltip?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ControlTextBox
            // 
            this.TextChanged += new System.EventHandler(this.ControlTextBox_TextChanged);
            this.MouseHover += new System.EventHandler(this.ControlTextBox_MouseHover);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
