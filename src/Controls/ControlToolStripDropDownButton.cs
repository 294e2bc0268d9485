/*
 * Tool strip drop-down button that opens its drop-down one pixel below where the base class would
 * place it; everything else is left to ToolStripDropDownButton.
 */
#nullable disable
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace utilUIDotNet.Controls
{
    [ToolboxItem(false)]
    public class ControlToolStripDropDownButton : ToolStripDropDownButton
    {
        private System.ComponentModel.IContainer components = null;

        public ControlToolStripDropDownButton()
        {
            this.InitializeComponent();
        }

        #region Overridens

        protected override Point DropDownLocation
        {
            // Takes the base location and adds 1 to Y, so (0,25) becomes (0,26); X is unchanged.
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
            this.Name = "ControlToolStripDropDownButton";
        }
        #endregion
    }
}
