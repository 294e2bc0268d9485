/*
 * Callback argument that carries a UserControlElement on top of DotNetCallbackArgs; the element is
 * set by the constructor and can be read or replaced through Element.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace utilUIDotNet.UserControls
{
    public class ElementCallbackArgs : CutilDotNet.Util.DotNetCallbackArgs
    {
        private UserControlElement element;
        public UserControlElement Element
        {
            get
            {
                return element;
            }
            set
            {
                element = value;
            }
        }
        public ElementCallbackArgs(UserControlElement element)
        {
            this.element = element;
        }
    }
}
