using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using utilUIDotNet.Controls.Basic;
using utilUIDotNet.Controls;
using utilUIDotNet.Util;
using CutilDotNet.Shell;
using CutilDotNet.Translation;
using CutilDotNet.Util;
using CutilDotNet.Resource;

namespace utilUIDotNet.UserControls.Basic
{
    /// <summary>
    /// UserControlFolderView Namespace
    /// </summary>
    [ToolboxItem(true)]
    public partial class UserControlFolderView : UserControlBase
    {
        #region public delegates and events

        //classes
        public class SizeChangedOnClickEventArgs : System.EventArgs
        {
            private System.Drawing.Size size;
            public SizeChangedOnClickEventArgs(System.Drawing.Size size)
            {
                this.size = size;
            }

            public System.Drawing.Size ChangedSize
            {
                get { return this.size; }
            }
        }

        //delegates
        public delegate void AddPathNodeEventHandler(object sender, AddPathNodeEventArgs e);
        public delegate void FolderContentChangedEventHandler(object sender, FolderContentChangedEventArgs e);
        public delegate void RemovePathNodeEventHandler(object sender, RemovePathNodeEventArgs e);
        public delegate void SelectedFolderChangedEventHandler(object sender, SelectedFolderChangedEventArgs e);
        public delegate void SizeChangedOnClickEventHandler(object sender, SizeChangedOnClickEventArgs e);

        //events
        public event SelectedFolderChangedEventHandler SelectedFolderChanged;
        public event FolderContentChangedEventHandler FolderContentChanged;
        public event AddPathNodeEventHandler OnAddPathNode;
        public event RemovePathNodeEventHandler OnRemovePathNode;
        public event SizeChangedOnClickEventHandler OnSizeChangedOnClick;

        #endregion public delegates and events


        #region consts, enums

        #endregion consts, enums


        #region members
        private ToolStripMenuItem menuItemAdd;
        private ToolStripMenuItem menuItemRemove;
        private ResourceImageList imageList;

        /// <summary>
        /// Tree height saved on collapse so that expanding can restore it.
        /// </summary>
        private int controlHeight = 0;
        /// <summary>
        /// Keeps the remove button's state while the view is collapsed, because the button is
        /// forced off there.
        /// </summary>
        private bool allowDelete = false;
        #endregion members


        #region public properties


        /// <summary>
        /// Liefert und setzt, ob die Selektion hervorgehoben werden soll
        /// </summary>
        public bool HideSelection
        {
            get { return this.controlFolderView.HideSelection; }
            set { this.controlFolderView.HideSelection = value; }
        }

        /// <summary>
        /// Liefert und setzt, ob die TreeNodes beim hinzufügen, innerhalb der Ebene sortiert werden sollen
        /// </summary>
        public bool Sorted
        {
            get { return this.controlFolderView.Sorted; }
            set { this.controlFolderView.Sorted = value; }
        }
        #endregion public properties


        #region private methods and properties

        /// <summary>
        /// Forwards the event with the inner folder view as sender, not this control.
        /// </summary>
        private void controlFolderView_SelectedFolderChanged(object sender, SelectedFolderChangedEventArgs e)
        {
            if (this.SelectedFolderChanged != null)
            {
                this.SelectedFolderChanged(sender, e);
            }
        }

        private void controlFolderView_FolderContentChanged(object sender, FolderContentChangedEventArgs e)
        {
            if (this.FolderContentChanged != null)
            {
                this.FolderContentChanged(sender, e);
            }
        }

        private void controlFolderView_OnAddPathNode(object sender, AddPathNodeEventArgs e)
        {
            // A root now exists, so removing becomes possible.
            this.menuItemRemove.Enabled = this.allowDelete = true;

            if (this.OnAddPathNode != null)
            {
                this.OnAddPathNode(sender, e);
            }
        }

        private void controlFolderView_OnRemovePathNode(object sender, RemovePathNodeEventArgs e)
        {
            this.menuItemRemove.Enabled = this.allowDelete = false;

            if (this.OnRemovePathNode != null)
            {
                this.OnRemovePathNode(sender, e);
            }
        }
        #endregion private methods and properties

        #region public methods

        /// <summary>
        /// Liefert zu einem ShellItem den entsprechenden TreeNode
        /// </summary>
        /// <param name="shellItem">Das, zum TreeNode, zugehörigen ShellItem</param>
        /// <param name="treeNode">Der ermittelte TreeNode</param>
        /// <returns>true, im Erfolgsfall, ansonsten, false</returns>
        public bool GetTreeNode(ShellItem shellItem, out TreeNode treeNode)
        {
            return this.controlFolderView.GetTreeNode(shellItem, out treeNode);
        }
        /// <summary>
        /// Findet heraus, ob der eine TreeNode den anderen beinhaltet
        /// </summary>
        /// <param name="parent">Enthält der TreeNode child</param>
        /// <param name="child">Innerhalb des TreeNodes parent</param>
        /// <returns>true, oder false</returns>
        public bool IsParentNode(TreeNode parent, TreeNode child)
        {
            return this.controlFolderView.IsParentNode(parent, child);
        }

        /// <summary>
        /// Findet wie oben, meldet aber alle Nodes, die zwischen den beiden liegen, zurück
        /// </summary>
        public bool IsParentNode(TreeNode parent, TreeNode child, out TreeNode[] path)
        {
            return this.controlFolderView.IsParentNode(parent, child, out path);
        }

        /// <summary>
        /// Ersetzt die TreeNodes im übergebenen Pfad, durch neu eingelesene
        /// </summary>
        /// <param name="currentPath">Ein Pfad zu einem Directory</param>
        public void RefreshTree(string currentPath)
        {
            this.controlFolderView.RefreshTree(currentPath);
        }

        /// <summary>
        /// Liefert das fsPath der selektierten Node
        /// </summary>
        public string SelectedPath()
        {
            return this.controlFolderView.SelectedPath();
        }

        /// <summary>
        /// Wählt einen TreeNode im Tree anhand eines gegebenen Pfades aus 
        /// </summary>
        /// <param name="path">Der Pfad zur gesuchten Node</param>
        /// <param name="expandNode">Die Node soll expandiert werden</param>
        /// <returns>Die TreeNode, von der übergebenen Pfad liefert, ansonsten null</returns>
        public TreeNode SelectPath(string path, bool expandNode)
        {
            return this.controlFolderView.SelectPath(path, expandNode);
        }

        /// <summary>
        /// Setzt eine Marke, ob eine Sortierung durchgeführt werden soll
        /// </summary>
        /// <param name="sorting">true zum sortieren, ansonsten false</param>
        public void SetSorting(bool sorting)
        {
            this.controlFolderView.SetSorting(sorting);
        }

        /// <summary>
        /// Fügt eine neue RootNode hinzu
        /// Diese wird nur angenommen, wenn sie auf der gleichen Ebene liegt, oder es sich um zB ein anderes Laufwerk handelt
        /// </summary>
        /// <param name="path">Der anzufügend Pfad</param>
        /// <returns>null, wenn der Node nicht angelegt werden kann, ansonsten der RootNode</returns>
        public TreeNode AddRootNode(string path)
        {
            return this.controlFolderView.AddRootNode(path);
        }
        #endregion public methods


        #region ctor


        public UserControlFolderView()
        {
            this.Font = utilUI.Fonts.DefaultFont;
            imageList = utilUI.ResourceImageList.Default;
            InitializeComponent();

            // Minimum height equals the toolbar height, so a control at exactly this height shows
            // only the toolbar. Collapse and controlFolderView_SizeChanged use this equality as
            // their collapsed test.
            this.MinimumSize = new System.Drawing.Size(100, toolStripFolderView.Height);

            allowDelete = false;

            //Rootpfad hinzufügen
            Bitmap imgAdd = imageList.GetBitmap("mgr_folder_add_", utilUI.Colors.TransparencyImage);
            // The toolbar buttons call straight into the inner folder view's add and remove
            // handlers.
            this.menuItemAdd = new ToolStripMenuItem(String.Empty, imgAdd, this.controlFolderView.OnAddRoot);
            if (this.menuItemAdd != null)
            {
                this.menuItemAdd.ToolTipText = TrtMsg.Get(TrtMsg.Group.wbGeneric, 10065, "Hinzufügen...");
                this.menuItemAdd.Enabled = true;
                this.toolStripFolderView.Items.Add(this.menuItemAdd);
            }

            //LöschBar, wenn es eine Wurzel gibt
            Bitmap imgDel = imageList.GetBitmap("del_16_", utilUI.Colors.TransparencyImage);          
            this.menuItemRemove = new ToolStripMenuItem(String.Empty, imgDel, this.controlFolderView.OnRemoveRoot);
            if (this.menuItemRemove != null)
            {
                this.menuItemRemove.ToolTipText = TrtMsg.Get(TrtMsg.Group.wbGeneric, 2643, "Entfernen");
                // Stays disabled until a root is added or the inner view reports the selection as
                // removable.
                this.menuItemRemove.Enabled = allowDelete;        // wird erst beim hinzufügen einer Root aktiviert
                this.toolStripFolderView.Items.Add(this.menuItemRemove);
            }

            this.controlPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.controlPictureBox.TransparenceColor = Color.FromArgb(212, 208, 200);
            this.controlPictureBox.ResourceImage = "navi_down_";
            this.controlPictureBox.TooltipText = this.toolStripFolderView.TooltipText = TrtMsg.Get(TrtMsg.Group.wbGeneric, 10264, "Klicken Sie hier, um die Ansicht zu reduzieren.");
        }
        #endregion ctor


        #region override methods

        private void controlFolderView_OnRemoveAblePathNode(object sender, RemoveAblePathNodeEventArgs e)
        {
            // The inner view decides whether the current node may be removed.
            this.menuItemRemove.Enabled = this.allowDelete = e.Removeable;
        }

        #endregion override methods


        #region controls eventHandling

        #region methoden

        /// <summary>
        /// Diese Methode kann über das Klicken auf das Bild aufgerufen werden
        /// </summary>
        /// <param name="sender">Der auslösende Sender</param>
        private void Collapse(object sender)
        {
            // Toggles between collapsed and expanded. The state is read from this control's own
            // height, while only the inner tree is resized here.
            Size pBSize = Size.Empty;

            pBSize.Width = this.controlFolderView.Width;

            if (this.ClientRectangle.Height != this.MinimumSize.Height)
            {
                // Expanded: save the current tree height and fold the tree to 0.
                this.controlHeight = this.controlFolderView.Height;
                pBSize.Height = 0;
            }
            else
            {
                // A saved height below 15, for example when the view has never been expanded,
                // falls back to 100.
                if (this.controlHeight < 15)
                {
                    this.controlHeight = 100;
                }

                pBSize.Height = this.controlHeight;
            }
            this.controlFolderView.Size = pBSize;

            if (OnSizeChangedOnClick != null)
            {
                // The reported size adds the toolbar height so the host can size the whole
                // control. For example, a tree of 148 with a toolbar of 25 gives 173, and folding
                // gives 0 + 25 = 25.
                pBSize.Height = pBSize.Height + this.MinimumSize.Height;
                this.OnSizeChangedOnClick(sender, new SizeChangedOnClickEventArgs(pBSize));
            }

        }

        #endregion

        private void toolStripFolderView_MouseUp(object sender, MouseEventArgs e)
        {
            // Clicks on the add or remove buttons must not also fold the view. Any other point on
            // the toolbar toggles it.
            if (!this.menuItemAdd.Bounds.Contains(e.Location))
            {
                if (!this.menuItemRemove.Bounds.Contains(e.Location))
                {
                    Collapse(sender);
                }
            }
        }

        /// <summary>
        /// Die Methode zum Event Handeln, wenn der PictureBox angeklickt wird
        /// </summary>
        /// <param name="sender">Der auslösende Sender</param>
        private void controlPictureBox_MouseClick(object sender, MouseEventArgs e)
        {
            Collapse(sender);
        }

        /// <summary>
        /// Die Methode zum Event Handling, wenn das Control FolderView sich ändert
        /// </summary>
        /// <param name="sender">Der auslösende Sender</param>
        private void controlFolderView_SizeChanged(object sender, EventArgs e)
        {
            if (menuItemRemove != null)
            {
                // Collapsed: disable the button. Expanding restores the remove state that adding,
                // removing and the inner view's removability keep in allowDelete.
                if (this.ClientRectangle.Height == this.MinimumSize.Height)
                {
                    this.menuItemRemove.Enabled = false;

                    if (this.controlPictureBox != null) { this.controlPictureBox.ResourceImage = "navi_up_"; }
                    this.controlPictureBox.TooltipText = this.toolStripFolderView.TooltipText = TrtMsg.Get(TrtMsg.Group.wbGeneric, 10265, "Klicken Sie hier, um die Ansicht zu erweitern.");
                }
                else
                {
                    this.menuItemRemove.Enabled = allowDelete;

                    if (this.controlPictureBox != null) { this.controlPictureBox.ResourceImage = "navi_down_"; }
                    this.controlPictureBox.TooltipText = this.toolStripFolderView.TooltipText = TrtMsg.Get(TrtMsg.Group.wbGeneric, 10264, "Klicken Sie hier, um die Ansicht zu reduzieren.");
                }
            }
        }


        /// <summary>
        /// Die Methode zum Event Handling, wenn das Control ToolStripFolderView sich ändert
        /// </summary>
        /// <param name="sender">Der auslösende Sender</param>
        private void toolStripFolderView_SizeChanged(object sender, EventArgs e)
        {
            if (this.toolStripFolderView.Visible)
            {
                // Keeps the minimum height in step with the toolbar, for example after a font
                // change, so the collapsed test still matches.
                if (this.MinimumSize.Height != this.toolStripFolderView.Height)
                {
                    this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width, this.toolStripFolderView.Height);
                }

                // Pins the picture box to the toolbar's right edge, inside its right margin.
                this.controlPictureBox.Left = this.toolStripFolderView.ClientRectangle.Right - this.toolStripFolderView.Margin.Right - this.controlPictureBox.Width;
            }
        }

        #endregion controls eventHandling

    }
}
