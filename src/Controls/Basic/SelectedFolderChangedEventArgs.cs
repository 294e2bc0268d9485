/*
 * Event data for folder trees. SelectedFolderChangedEventArgs takes the ShellItem from the
 * selected node's Tag at construction and resolves its real path on every Path read, while
 * FolderContentChangedEventArgs only carries a path string.
 */
using System.Windows.Forms;
using CutilDotNet.Shell;

namespace utilUIDotNet.Controls.Basic
{
    public class SelectedFolderChangedEventArgs : System.EventArgs
    {
        private TreeNode node;
        private ShellItem item;
        public SelectedFolderChangedEventArgs(System.Windows.Forms.TreeNode node)
        {
            this.node = node;
            // The Tag must hold a ShellItem: another type throws InvalidCastException, a null Tag
            // gives a null item, and a null node throws.
            this.item = (ShellItem)node.Tag;
        }
        public System.Windows.Forms.TreeNode Node { get { return this.node; } }
        public CutilDotNet.Shell.ShellItem Item { get { return this.item; } }
        public string Path { get { return ShellItem.GetRealPath(this.item); } }
    }

    public class FolderContentChangedEventArgs : System.EventArgs
    {
        private string path;
        public FolderContentChangedEventArgs(string path)
        {
            this.path = path;
        }
        public string Path { get { return this.path; } }
    }
}
