/*
 * Two event-data classes: one carries the path of a node to remove, the other a flag saying
 * whether removal is allowed. Both values are set in the constructor and exposed read-only.
 */
namespace utilUIDotNet.Controls.Basic
{
    public class RemovePathNodeEventArgs : System.EventArgs
    {
        private string path;
        public RemovePathNodeEventArgs(string path)
        {
            this.path = path;
        }
        public string Path { get { return this.path; } }
    }

    public class RemoveAblePathNodeEventArgs : System.EventArgs
    {
        private bool removeable;
        public RemoveAblePathNodeEventArgs(bool removeable)
        {
            this.removeable = removeable;
        }
        public bool Removeable { get { return this.removeable; } }
    }
}
