/*
 * Builds a labelled combo box on UserControlLabeledContainer. The constructor creates a
 * ControlComboBox and sizes this control to the combo box's height. It then registers the combo
 * box as the client control, so the container places it to the right of the label.
 * SelectedIndexChanged of the combo box is re-raised as this control's event. Binding, loading,
 * ReadOnly, SelectedIndex, DropDownHeight and Disable all delegate to the combo box.
 */
using System;

using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// Labelled wrapper around ControlComboBox. Most members pass straight through to the inner
    /// combo box.
    /// </summary>
    [ToolboxItem(true)]
    public class UserControlLabeledComboBox : UserControlLabeledContainer
    {
        #region Constructor / Destructor

        public UserControlLabeledComboBox()
        {
            InitializeComponent();
            // The height is read after InitializeComponent has sized the combo box.
            this.Height = userControlComboBox1.Height;
            // SetClientControl makes the next paint measure the label and move the combo box
            // beside it.
            this.SetClientControl(this.userControlComboBox1);

            // Subscribed here because InitializeComponent does not wire this event.
            userControlComboBox1.SelectedIndexChanged += userControlComboBox1_SelectedIndexChanged;
        }
        #endregion

        #region Events

        public event EventHandler SelectedIndexChanged;

        private void userControlComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The sender passed on is the inner combo box, not this control.
            if (this.SelectedIndexChanged != null) this.SelectedIndexChanged(sender, e);
        }
        #endregion
        #region Interface

        public void Bind(FieldString fieldString)
        {
            // Each Bind overload forwards unchanged to the combo box, which alone decides how the
            // field and item list are shown.
            this.userControlComboBox1.Bind(fieldString);
        }

        public void Bind(FieldBase fieldBase, List<FieldBase> fieldBaseList)
        {
            this.userControlComboBox1.Bind(fieldBase, fieldBaseList);
        }

        public void Bind(FieldBase fieldBase, List<FieldKeyItem> fieldKeyItemList)
        {
            this.userControlComboBox1.Bind(fieldBase, fieldKeyItemList);
        }

        public void LoadData()
        {
            // Reloads the combo box from whatever field it was last bound to.
            this.userControlComboBox1.LoadData();
        }

        public Boolean ReadOnly
        {
            get { return this.userControlComboBox1.ReadOnly; }
            set
            {
                this.userControlComboBox1.ReadOnly = value;
            }
        }

        public Int32 SelectedIndex
        {
            get { return this.userControlComboBox1.SelectedIndex; }
            set { this.userControlComboBox1.SelectedIndex = value; }
        }

        public Int32 DropDownHeight
        {
            get
            {
                return this.userControlComboBox1.DropDownHeight;
            }
            set
            {
                this.userControlComboBox1.DropDownHeight = value;
            }
        }

        public void Disable()
        {
            this.userControlComboBox1.Disable();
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
        private utilUIDotNet.Controls.ControlComboBox userControlComboBox1;

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.userControlComboBox1 = new utilUIDotNet.Controls.ControlComboBox();
            this.SuspendLayout();
            // 
            // userControlComboBox1
            // 
            this.userControlComboBox1.DropDownHeight = 106;
            this.userControlComboBox1.Location = new System.Drawing.Point(42, 0);
            this.userControlComboBox1.Name = "userControlComboBox1";
            this.userControlComboBox1.ReadOnly = false;
            this.userControlComboBox1.SelectedIndex = -1;
            this.userControlComboBox1.Size = new System.Drawing.Size(150, 21);
            this.userControlComboBox1.TabIndex = 1;
            // 
            // UserControlLabeledComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.userControlComboBox1);
            this.Name = "UserControlLabeledComboBox";
            this.Controls.SetChildIndex(this.userControlComboBox1, 0);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
