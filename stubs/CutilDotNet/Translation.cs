// Stand-in for CutilDotNet.Translation, the host's translation tables. No table is here, so a
// text stays as given.
using System.Windows.Forms;

namespace CutilDotNet.Translation
{
    public static class TrtMsg
    {
        public enum Group { Common, CustControl, Dialog, ReturnVal, Util, WebClient, wbGeneric }

        public static string Get(Group group, int id, string text)
        {
            return text;
        }

        public static string TranslateText(string text)
        {
            return text;
        }

        /// <summary>Translates the texts of a control and all its children.</summary>
        public static void Translate(Control control)
        {
            string text = TranslateText(control.Text);
            if (text != control.Text)
                control.Text = text;
            if (control is ToolStrip strip)
                foreach (ToolStripItem item in strip.Items)
                    if (TranslateText(item.Text) != item.Text)
                        item.Text = TranslateText(item.Text);
            foreach (Control child in control.Controls)
                Translate(child);
        }
    }

    public static class uiTrtMsg
    {
        public static void Translate(Control control)
        {
            TrtMsg.Translate(control);
        }
    }
}
