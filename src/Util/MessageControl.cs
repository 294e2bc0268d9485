/*
 * Shows the standard message boxes with fixed button and icon sets and returns the user's choice.
 */
using System.Windows.Forms;

namespace utilUIDotNet.Util
{
    /// <summary>
    /// The library's message boxes.
    /// </summary>
    public static class MessageControl
    {
        public static DialogResult ShowInformation(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowWarning(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static DialogResult ShowYesNo(string text, string caption)
        {
            // A Yes/No box returns DialogResult.Yes or DialogResult.No.
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
