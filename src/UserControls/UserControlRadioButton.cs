using System;
using System.ComponentModel;
using System.Windows.Forms;
using utilUIDotNet.Controls;

namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// A radio button with the value that its ControlGroupBox reads and sets. When it becomes
    /// checked it tells the group.
    /// </summary>
    [ToolboxItem(true)]
    public class UserControlRadioButton : RadioButton
    {
        public UserControlRadioButton()
        {
            this.Font = utilUI.Fonts.DefaultFont;
        }

        [Category("Design")]
        [DefaultValue((short)0)]
        public short Value { get; set; }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            if (this.Checked && this.Parent is ControlGroupBox group)
                group.OnCheckedChanged();
        }
    }
}
