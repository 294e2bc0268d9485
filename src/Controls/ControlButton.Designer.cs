using utilUI;

namespace utilUIDotNet.Controls
{
    public partial class ControlButton
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.Name = "UserControlButton";
            this.Size = new System.Drawing.Size(91, 26);

            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ControlButton_Paint);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ControlButton_KeyPress);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlButton_MouseDown);
            this.MouseLeave += new System.EventHandler(this.ControlButton_MouseLeave);
            this.MouseHover += new System.EventHandler(this.ControlButton_MouseHover);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ControlButton_MouseUp);

            this.ResumeLayout(false);
        }
    }
}
