/*
 * Wraps one WinForms CheckBox in a UserControlBase so that its caption and checked state can be
 * set from outside, and can be mirrored into a FieldBool. Bind stores the field and pulls its
 * value into the box. After that, every change of the box's state is written back to the field and
 * re-raised as this control's CheckedChanged. This holds whether the change comes from the user,
 * from the Checked setter or from LoadData. The font comes from utilUI.Fonts, and painting applies
 * the shared text rendering hint.
 */
using System;

using System.Windows.Forms;
using System.ComponentModel;

namespace utilUIDotNet.UserControls
{
    [ToolboxItem(true)]
    public class UserControlCheckBox : UserControlBase
    {
        #region Interface

        /// <summary>
        /// Die Beschriftung des UserControlCheckBox-Steuerelements.
        /// </summary>
        [Browsable(true)]
        [Category("Design")]
        [Description("")]        
        public String Caption { 
            get { return this.checkBox1.Text; }
            set { this.checkBox1.Text = value; }
        }
       
        
        public Boolean Checked
        {
            get { return this.checkBox1.Checked; }
            set { this.checkBox1.Checked = value; }
        }

        #endregion

        #region Constructor

        public UserControlCheckBox()
        {
            // checkBox1 sets no font of its own in InitializeComponent, so it takes this font as
            // the ambient font of its parent.
            this.Font = utilUI.Fonts.DefaultFont;

            this.InitializeComponent();           

        }

        #endregion

        #region CheckBox

        #region Implementation

        
        /// <summary>
        /// Null until Bind is called. While it is null, the box works unbound and neither LoadData
        /// nor the change handler touches a field.
        /// </summary>
        private FieldBool fieldBool;

        #endregion

        #region Binding
        /// <summary>
        ///  Assoziiert das UserControlCheckBox-Steuerelement mit einem übergebenen FieldBool-Objekt.
        /// </summary>
        /// <param name="fieldBool"></param>
        public void Bind(FieldBool fieldBool)
        {
            this.fieldBool = fieldBool;
            // LoadData sets checkBox1.Checked. When the value differs, this raises
            // checkBox1_CheckedChanged, which writes the same value back and fires CheckedChanged.
            this.LoadData();       
        }

        /// <summary>
        /// Lädt die Daten in das UserControlCheckBox-Steuerelement
        /// </summary>
        public void LoadData()
        {
            // Without a bound field there is nothing to load, and the box keeps its current state.
            if (this.fieldBool != null)
            {
                checkBox1.Checked = this.fieldBool.Value;
            }
        }
        #endregion

        #region Checked-Event
        public event EventHandler CheckedChanged;

        /// <summary>
        /// Wired in InitializeComponent. It updates the field before notifying subscribers, so a
        /// handler that reads the field already sees the new value.
        /// </summary>
        private void checkBox1_CheckedChanged(Object sender, EventArgs e)
        {
            if (this.fieldBool != null)
            {
                this.fieldBool.Value = checkBox1.Checked;
            }
            if (this.CheckedChanged != null)
            {
                // The sender passed on is the inner checkBox1, not this UserControlCheckBox.
                this.CheckedChanged(sender, e);
            }
        }
        #endregion
        #endregion


        #region Paint


        protected override void OnPaint(PaintEventArgs e)
        {
            // Set before base.OnPaint, so any Paint handlers of this control draw with the shared
            // hint.
            e.Graphics.TextRenderingHint = utilUI.Fonts.TextRenderingHint;
            base.OnPaint(e);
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

        #endregion )

        #region Vom Komponenten-Designer generierter Code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox checkBox1;

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(3, 3);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(80, 17);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // UserControlCheckBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBox1);
            this.Name = "UserControlCheckBox";
            this.Size = new System.Drawing.Size(150, 23);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
