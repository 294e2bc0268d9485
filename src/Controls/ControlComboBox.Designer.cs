using utilUI;

namespace utilUIDotNet.Controls
{
    public partial class ControlComboBox
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();

            base.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Size = new System.Drawing.Size(121, 19);

            this.SelectedIndexChanged += new System.EventHandler(this.ControlComboBox_SelectedIndexChanged);
            this.DropDownStyleChanged += new System.EventHandler(this.ControlComboBox_DropDownStyleChanged);
            this.TextChanged += new System.EventHandler(this.ControlComboBox_TextChanged);
            this.VisibleChanged += new System.EventHandler(this.ControlComboBox_VisibleChanged);

            this.ResumeLayout(false);
        }
    }
}
