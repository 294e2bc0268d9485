/*
 * Builds a labelled text box on UserControlLabeledContainer, with a ControlTextBox as the client
 * control. Text, binding, loading, password character, ReadOnly, Multiline, focus and enabling all
 * forward to the inner box. The inner box's TextChanged, KeyDown, KeyPress and KeyUp are re-raised
 * as this control's own events. TextChanged passes this control as the sender, while the key
 * events pass the inner box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace utilUIDotNet.UserControls
{
    [ToolboxItem(true)]
    public class UserControlLabeledTextBox : UserControlLabeledContainer
    {
        #region Constructor / Destructor

        public UserControlLabeledTextBox()
        {
            InitializeComponent();
            // The height is read after InitializeComponent has sized the inner box.
            this.Height = userControlTextBoxLabeled.Height;
            // SetClientControl makes the next paint measure the label and move the text box beside
            // it.
            this.SetClientControl(this.userControlTextBoxLabeled);

            // The inner box's events are hooked here because InitializeComponent does not wire
            // them.
            userControlTextBoxLabeled.TextChanged += new EventHandler(this.userControlTextBox1_TextChanged);
            this.userControlTextBoxLabeled.KeyDown += new KeyEventHandler(this.userControlTextBox1_KeyDown);
            this.userControlTextBoxLabeled.KeyPress += new KeyPressEventHandler(this.userControlTextBox1_KeyPress);
            this.userControlTextBoxLabeled.KeyUp += new KeyEventHandler(this.userControlTextBox1_KeyUp);
               
        }

        #endregion
        #region Interface 
       
        /// <summary>
        /// Text reads and writes the inner box, so the caption on the left is set through Label,
        /// not Text.
        /// </summary>
        public override String Text
        {
            get { return userControlTextBoxLabeled.Text; }
            set { userControlTextBoxLabeled.Text = value; }
        }

        public void Bind(FieldBase fieldBase)
        {
            this.userControlTextBoxLabeled.Bind(fieldBase);          
        }

        public void LoadData()
        {
            this.userControlTextBoxLabeled.LoadData();        
        }



        public Char PasswordChar
        {
            get { return this.userControlTextBoxLabeled.PasswordChar; }
            set { this.userControlTextBoxLabeled.PasswordChar = value; }
        }

        public Boolean ReadOnly
        {
            get { return this.userControlTextBoxLabeled.ReadOnly; }
            set {
                this.userControlTextBoxLabeled.ReadOnly = value;
                // The back colour is refreshed right after the read-only state changes, so the box
                // looks editable or not to match.
                this.userControlTextBoxLabeled.UpdateBackColor();
            }
        }

        public Boolean Multiline
        {
            get
            {
                return this.userControlTextBoxLabeled.Multiline;
            }
            set
            {
                this.userControlTextBoxLabeled.Multiline = value;
            }
        }

        /// <summary>
        /// These events hide the Control events of the same names. Code that subscribes through a
        /// Control reference gets the base events, not these forwarded ones.
        /// </summary>
        public event EventHandler TextChanged;
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;
        public event KeyEventHandler KeyUp;
        #endregion
        #region Sonstiges
        public void SetFocus()
        {
            // Focus goes to the inner text box, not to the container.
            this.userControlTextBoxLabeled.Focus();
        }

        public void Enable()
        {
            this.userControlTextBoxLabeled.Enable();
        }

        public void Disable()
        {
            this.userControlTextBoxLabeled.Disable();
        }

        #endregion

        #region Implementation

        private void userControlTextBox1_TextChanged(Object sender, EventArgs e)
        {
            // Unlike the key handlers, TextChanged reports this control as the sender.
            if (this.TextChanged != null) this.TextChanged(this, e);
        }

        private void userControlTextBox1_KeyDown(Object sender, KeyEventArgs e)
        {
            // The key events pass the inner text box as the sender.
            if (this.KeyDown != null) this.KeyDown(sender, e);
        }
        private void userControlTextBox1_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (this.KeyPress != null) this.KeyPress(sender, e);
        }
        private void userControlTextBox1_KeyUp(Object sender, KeyEventArgs e)
        {
            if (this.KeyUp != null) this.KeyUp(sender, e);
        }
        #endregion
        #region IDisposable-Member

        /// <summary>
        /// Die nicht verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(Boolean disposing)
        {
            // components stays null unless the designer creates it, so the check is needed before
            // disposing it.
            if (disposing && (this.components != null)) this.components.Dispose();

            base.Dispose(disposing);   
        }

        #endregion

        #region Vom Komponenten-Designer generierter Code

        private System.ComponentModel.IContainer components;
        private utilUIDotNet.Controls.Basic.ControlTextBox userControlTextBoxLabeled;

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.userControlTextBoxLabeled = new utilUIDotNet.Controls.Basic.ControlTextBox();
            this.SuspendLayout();
            // 
            // userControlTextBoxLabeled
            // 
            this.userControlTextBoxLabeled.AllowDrop = true;
            this.userControlTextBoxLabeled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.userControlTextBoxLabeled.EditableOnFocus = false;
            this.userControlTextBoxLabeled.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.userControlTextBoxLabeled.Location = new System.Drawing.Point(60, -1);
            this.userControlTextBoxLabeled.MaxLength = 32767;
            this.userControlTextBoxLabeled.Multiline = false;
            this.userControlTextBoxLabeled.Name = "controlLabeledTextBox";
            this.userControlTextBoxLabeled.PasswordChar = '\0';
            this.userControlTextBoxLabeled.ReadOnly = false;
            this.userControlTextBoxLabeled.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.userControlTextBoxLabeled.SelectedText = "";
            this.userControlTextBoxLabeled.Size = new System.Drawing.Size(49, 19);
            this.userControlTextBoxLabeled.TabIndex = 1;
            this.userControlTextBoxLabeled.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            this.userControlTextBoxLabeled.TooltipText = "";
            this.userControlTextBoxLabeled.WordWrap = true;
            // 
            // UserControlLabeledTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.userControlTextBoxLabeled);
            this.Name = "UserControlLabeledTextBox";
            this.Size = new System.Drawing.Size(159, 20);
            this.Controls.SetChildIndex(this.userControlTextBoxLabeled, 0);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
