/*
 * Tool strip split button that places its drop-down one pixel lower than ToolStripSplitButton
 * would and otherwise behaves like the base.
 */
#nullable disable
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace utilUIDotNet.Controls
{
    [ToolboxItem(false)]
    public class ControlToolStripSplitButton : ToolStripSplitButton
    {
        private System.ComponentModel.IContainer components = null;

        public ControlToolStripSplitButton()
        {
            this.InitializeComponent();
        }

        
        protected override Point DropDownLocation
        {
            // The base location with Y increased by 1, e.g. (0,22) becomes (0,23).
            get { return new Point(base.DropDownLocation.X, base.DropDownLocation.Y + 1); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
        }
    }
}
