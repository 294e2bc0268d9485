/*
 * Carries a single path string as event data, fixed when the args object is constructed.
 */
namespace utilUIDotNet.Controls.Basic
{
    public class AddPathNodeEventArgs : System.EventArgs
    {
        private string path;
        public AddPathNodeEventArgs(string path)
        {
            this.path = path;
        }
        public string Path { get { return this.path; } }
    }
}
