/*
 * Treats its UserControlRadioButton children as one choice holding a short value. GetValue reports
 * the value of the first checked radio, and SetValue checks the first radio whose value matches.
 * OnCheckedChanged raises CheckedChanged, except while SetValue is running.
 */
using System;
using System.Windows.Forms;
using utilUI;
using utilUIDotNet.UserControls;

namespace utilUIDotNet.Controls
{
    public class ControlGroupBox : GroupBox
    {
        /// <summary>
        /// OnCheckedChanged stays silent while this is true, which is only during SetValue.
        /// </summary>
        private bool settingValue;

        public event EventHandler CheckedChanged;

        public ControlGroupBox() : base()
        {
            this.Font = Fonts.DefaultFont;
        }

        /// <summary>
        /// Only direct children are searched; if none is checked, it returns false with value 0.
        /// </summary>
        public bool GetValue(out short value)
        {
            UserControlRadioButton rb;
            foreach (Control c in this.Controls)
            {
                if (c != this && c is UserControlRadioButton)
                {
                    rb = (UserControlRadioButton)c;
                    if (rb.Checked)
                    {
                        value = rb.Value;
                        return true;
                    }
                }
            }
            value = (short)0;
            return false;
        }

        /// <summary>
        /// Returns false when no radio has the value; this method never unchecks any radio.
        /// </summary>
        public bool SetValue(short value)
        {
            this.settingValue = true;
            UserControlRadioButton rb;
            foreach (Control c in this.Controls)
            {
                if (c is UserControlRadioButton)
                {
                    rb = (UserControlRadioButton)c;
                    if (rb.Value == value)
                    {
                        rb.Checked = true;
                        this.settingValue = false;
                        return true;
                    }
                }
            }
            this.settingValue = false;
            return false;
        }

        public void OnCheckedChanged()
        {
            if (!this.settingValue && this.CheckedChanged != null) { this.CheckedChanged(this, new EventArgs()); }
        }
    }
}
