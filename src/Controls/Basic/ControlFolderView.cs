namespace utilUIDotNet.Controls.Basic
{
using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using CutilDotNet.OsSpecific;
using CutilDotNet.Shell;
using CutilDotNet.Translation;

/// <summary>
/// Ordnerbaum im Stil von Win98/ME für verschiedene Anwendungen.
/// </summary>
/// <version> 2005-09-08 </version>
public class ControlFolderView : System.Windows.Forms.TreeView
{
#region Attribute
  private TreeNode desktopNode_;
  private TreeNode myCompNode_;
  private TreeNode networkNode_;
  private ShellBrowser shellBrowser_;
  private MenuItem addMenuItem_;
  private MenuItem removeMenuItem_;
  private FolderBrowserDialog browserDialog;
  private UpdateInvoker updateInvoker;
  /// <summary>
  /// When false, AfterSelect raises no events and leaves the remove item as it is.
  /// </summary>
  private bool selectionChange_ = true;
#endregion

#region Konstruktoren und Destruktor
  /// <summary>
  /// Konstruktor
  /// </summary>
  public ControlFolderView()
  {
    Font = utilUI.Fonts.DefaultFont;
    // This call is required by the Windows.Forms Designer.
    InitializeComponent();
    this.sorter_ = new ControlFolderViewSorter();    // 23.06.04
    // The system image list is attached on every handle creation, so a recreated handle gets it
    // again.
    this.HandleCreated += new EventHandler(ControlFolderView_HandleCreated);
    this.BeforeExpand += new TreeViewCancelEventHandler(ControlFolderView_BeforeExpand);
    this.AfterSelect += new TreeViewEventHandler(ControlFolderView_AfterSelect);
    Nodes.Clear();
    if (!DesignMode)
    {
      // Only the shell browser is created and the desktop expanded here. Nodes are built by
      // RefreshTree, which uses the desktop as root.
      InitBaseItems(false);
    } // End if
    updateInvoker = new UpdateInvoker(ShellItemUpdateInvoke);     // 29.06.04
    SetSorting(true);     // 23.06.04
    ContextMenu mc = new ContextMenu(); // 02.07.04
    addMenuItem_ = new MenuItem(TrtMsg.Get(TrtMsg.Group.Common, 10065, "Hinzufügen..."), new EventHandler(OnAddRoot));
    removeMenuItem_ = new MenuItem(TrtMsg.Get(TrtMsg.Group.Common, 2643, "Entfernen"), new EventHandler(OnRemoveRoot));
    // Starts disabled. AfterSelect enables it only while a top-level node is selected.
    removeMenuItem_.Enabled = false;
    mc.MenuItems.Add(addMenuItem_);
    mc.MenuItems.Add(removeMenuItem_);
    ContextMenu = mc;
  } // End ControlFolderView   

#region interne Eigenschaften
  /// <summary>
  ///  Unterstützt unterdrücken des AfterSelect events intern.
  /// </summary>
  [Browsable(false)]
  internal bool SelectionChange
  {
    get { return selectionChange_; }
    set { selectionChange_ = value; } 
  } // End SelectedChange
#endregion
#endregion

#region Event-Behandlung
  private void shellBrowser_ShellItemUpdate(object sender, ShellItemUpdateEventArgs e)
  {
    if (this.InvokeRequired)
    {
      // Shell notifications can arrive off the UI thread. Invoke runs the update on the control's
      // thread and waits for it to finish.
      Invoke(updateInvoker, new object [] { sender, e });
    }
    else
    {
      ShellItemUpdateInvoke(sender, e);
    } // End if
  } // End shellBrowser_ShellItemUpdate

  private delegate void UpdateInvoker(object sender, ShellItemUpdateEventArgs e);
  private void ShellItemUpdateInvoke(object sender, ShellItemUpdateEventArgs e)
  {
    TreeNode tn;
    switch (e.UpdateType)
    {
      case ShellItemUpdateType.ItemChanged:
      {
        if (this.GetTreeNode(e.NewItem, out tn))
        {
          tn.Text = e.NewItem.Text;
          tn.Name = tn.Text;
          if (e.NewItem.IsFolder)
          {
            ExtendTreeNode(tn, true);
          } // End if
        } // End if
      break;
    } // End case
      case ShellItemUpdateType.ImageChanged:
      {
        if (this.GetTreeNode(e.NewItem, out tn))
        {
          // The selected path is saved first because clearing the children may drop the selected
          // node. It is reselected afterwards if the selection moved.
          string oldPath = SelectedPath();
          bool reExtend = tn.IsExpanded;
          e.NewItem.Clear(false, true);
          tn.Nodes.Clear();
          tn.ImageIndex = e.NewItem.ImageIndex;
          if (e.NewItem.HasSubfolder)
          {
            tn.Nodes.Add(string.Empty);
            if (reExtend)
            {
              ExtendTreeNode(tn, true);
            } // End if
          } // End if
          if (oldPath != SelectedPath())
          {
            SelectPath(oldPath, true);
          } // End if
        } // End if
      break;
    } // End case
      case ShellItemUpdateType.Collapse:
      {
        if (this.GetTreeNode(e.NewItem, out tn))
        {
          tn.Collapse(true);
          e.NewItem.Clear(false, true);
          // Selection moves to the parent before the children are cleared, so it never refers to a
          // removed node.
          if (tn.Equals(this.SelectedNode) || (this.SelectedNode != null && this.IsParentNode(tn, this.SelectedNode)))
          {
            this.SelectedNode = tn.Parent;
          } // End if
          tn.Nodes.Clear();
          tn.ImageIndex = e.NewItem.ImageIndex;
          if (e.NewItem.HasSubfolder)
          {
            tn.Nodes.Add(string.Empty);
          } // End if
        }// End if
      break;
    } // End case
      case ShellItemUpdateType.FolderCreated: 
      {
        ShellItem parent = (sender as ShellItem);
        if (this.GetTreeNode(parent, out tn))
        {
          TreeNode add = new TreeNode(e.NewItem.Text, e.NewItem.ImageIndex, e.NewItem.SelectedImageIndex);
          add.Tag = e.NewItem;
          if (e.NewItem.HasSubfolder)
          {
            add.Nodes.Add(string.Empty);
          } // End if
          add.Name = add.Text;
          tn.Nodes.Add(add);
        }// End if
      break;
    } // End case
      case ShellItemUpdateType.FolderDeleted:
      {
        ShellItem parent = (sender as ShellItem);
        if (this.GetTreeNode(parent, out tn))
        {
          // Removal goes by key, which finds the child only because every node's Name equals its
          // Text.
          tn.Nodes.RemoveByKey(e.OldItem.Text);
        } // End if
      break;
    } // End case
  } // End switch
    // Raised after every update type, also when no matching node was found in this tree.
    this.OnFolderContentChanged(new FolderContentChangedEventArgs(ShellItem.GetRealPath(e.NewItem)));
  } // End ShellItemUpdateInvoke

  private void InitBaseItems(bool UseDesktopRoot)
  {
    if (shellBrowser_ == null)
    {
      shellBrowser_ = new ShellBrowser();
      shellBrowser_.ShellItemUpdate += new ShellItemUpdateEventHandler(shellBrowser_ShellItemUpdate);
    } // End if
    // The desktop is expanded even without a desktop root, because PathExists and SelectPath look
    // up its subfolders.
    shellBrowser_.DesktopItem.Expand(false, true, IntPtr.Zero); // 23.06.04 Unerläßlich für die Anzeige einzelner Knoten
    if (UseDesktopRoot)
    {
      desktopNode_ = new TreeNode(shellBrowser_.DesktopItem.Text, shellBrowser_.DesktopItem.ImageIndex, shellBrowser_.DesktopItem.SelectedImageIndex);
      desktopNode_.Tag = shellBrowser_.DesktopItem;
      desktopNode_.Name = desktopNode_.Text;
      this.Nodes.Add(desktopNode_);
      foreach (ShellItem child in shellBrowser_.DesktopItem.SubFolders)
      {
        // 22.06.04: Die Systemsteuerung und den Papierkorb nicht aufnehmen
        if (child.Text != shellBrowser_.ControlPanelName && child.Text != shellBrowser_.RecycleBinName)
        {
          TreeNode tn = new TreeNode(child.Text, child.ImageIndex, child.SelectedImageIndex);
          tn.Tag = child;
          tn.Name = tn.Text;
          if (tn.Text == shellBrowser_.MyComputerName)
          {
            this.myCompNode_ = tn;
            // My Computer is loaded at once so its drives exist as nodes; SelectPath compares
            // drive paths against them.
            child.Expand(false, true, IntPtr.Zero);
            foreach(ShellItem firstChild in child.SubFolders)
            {
              TreeNode tn_ = new TreeNode(firstChild.Text, firstChild.ImageIndex, firstChild.SelectedImageIndex);
              tn_.Tag = firstChild;
              tn_.Name = tn_.Text;
              if (firstChild.HasSubfolder)
              {
                tn_.Nodes.Add(string.Empty);
              } // End if
              tn.Nodes.Add(tn_);
            } // End foreach
                        
          } // Ende myComputer-Behandlung
          else if (tn.Text == shellBrowser_.NetworkName)
          {
            this.networkNode_ = tn;
            // Network always gets a placeholder without asking for subfolders. Its contents are
            // read only on expansion.
            tn.Nodes.Add(string.Empty);
          }
          else
          {
            if (child.HasSubfolder)
            {
              tn.Nodes.Add(string.Empty);
            } // End if
          } // End if
          desktopNode_.Nodes.Add(tn);
        } // End normale Toplevelverzeichnisbehandlung
      } // End foreach
      desktopNode_.Expand();
    } // End if
  } // End InitBaseItems
#endregion

#region Zeitgleiche Methoden
  /// <summary>
  /// Lädt den Pfadbaum neu und wählt den übergebenenen Pfad.
  /// </summary>
  /// <param name="currentPath"> Der Pfad, der markiert wird. </param>
  public void RefreshTree(string currentPath)
  {
    this.Nodes.Clear();    
    InitBaseItems(true);
    SelectPath(currentPath, true);
  } // End RefreshTree

  /// <summary>
  /// Gibt den zum ShellItem auf dem TreeView.Node.Tag basierenden TreeNode heraus.
  /// </summary>
  /// <param name="shellItem"> Das ShellItem, das den gesuchten TreeNode.Tag bildet. </param>
  /// <param name="treeNode"> Der gefundene ShellItem (nur bei erfolgter Suche). </param>
  /// <returns> false wenn TreeNode nicht in diesem TreeView vorhanden ist. </returns>
  public bool GetTreeNode(ShellItem shellItem, out TreeNode treeNode)
  {
    treeNode = null;
    if (this.Nodes.Count == 0)
    {
      return false;
    }
    foreach(TreeNode tn in this.Nodes)
    {
      if (ContainsNode(shellItem, tn, ref treeNode))
      {
        return true;
      } // End if
    } // End foreach
    return false;
  } // End GetTreeNode

  private bool ContainsNode(ShellItem shellItem, TreeNode rootNode, ref TreeNode treeNode)
  {
    if (rootNode != null)
    {
      ShellItem current = (ShellItem) rootNode.Tag;
      if (current != null)
      {
        // Nodes are matched by full PIDL, not by text. The search is depth-first and the first hit
        // wins.
        if (current.PIDLFull.Equals(shellItem.PIDLFull))
        {
          treeNode = rootNode;
          return true;
        } // End if
      } // End if
      foreach (TreeNode tn in rootNode.Nodes)
      {
        if (ContainsNode(shellItem, tn, ref treeNode))
        {
          return true;
        } // End if
      } // End foreach
    } // End if
    return false;
  } // End ContainsNode

  /// <summary>
  ///  Prüft, ob der parent Teil des Verzeichnispfads child ist.
  ///  Wenn 'child' dem Pfad 'parent' oder einem Ordner überhalb von 'parent' untergliedert ist, wird true zurückgegeben.
  /// </summary>
  /// <param name="parent"> Der potenzielle übergeordnete Ordner (muss im Netzbaum 'child' übergeordnet sein) </param>
  /// <param name="child"> Der potenzielle untergeordnete Ordner (muss im Netzbaum 'parent' untergeordnet sein)  </param>
  /// <returns> true wenn 'parent' im Netzbaum ein Ordner höherer Ordnung als child ist </returns>
  public bool IsParentNode(TreeNode parent, TreeNode child)
  {
    // Only strict ancestors count. With A > B > C, IsParentNode(A, C) is true and IsParentNode(C,
    // C) is false. child must not be null.
    for (TreeNode tn = child; tn.Parent != null; tn = tn.Parent)
    {
      if (tn.Parent.Equals(parent))
      {
        return true;
      } // End if
    } // End if
    return false;
  } // End IsParentNode

  /// <summary>
  ///  Prüft, ob der parent Teil des Verzeichnispfads child ist und gibt bei Bejahung den direkten Pfad 
  ///  vom übergeordneten Ordner bis zum darunter gelegenen Ordner in 'path'.
  ///  Wenn 'child' dem Pfad 'parent' oder einem Ordner überhalb von 'parent' untergliedert ist, wird true zurückgegeben.
  /// </summary>
  /// <param name="parent"> Der potenzielle übergeordnete Ordner (muss im Netzbaum 'child' übergeordnet sein) </param>
  /// <param name="child"> Der potenzielle untergeordnete Ordner (muss im Netzbaum 'parent' untergeordnet sein)  </param>
  /// <param name="path"> Der direkte Pfad vom übergeordneten Ordner bis zum darunter gelegenen Ordner. </param>
  /// <returns> true wenn 'parent' im Netzbaum ein Ordner höherer Ordnung als child ist </returns>
  public bool IsParentNode(TreeNode parent, TreeNode child, out TreeNode[] path)
  {
    ArrayList mypath = new ArrayList();
    // Collects the chain upward and reverses it. For A > B > C, IsParentNode(A, C, out path)
    // yields [A, B, C]. path is null when parent is not an ancestor.
    for (TreeNode tn = child; tn.Parent != null; tn = tn.Parent)
    {
      mypath.Add(tn);
      if (tn.Parent.Equals(parent))
      {
        mypath.Add(parent);
        mypath.Reverse();
        path = (TreeNode[])mypath.ToArray(typeof(TreeNode));
        return true;
      } // End if
    } // End if
    path = null;
    return false;
  } // End IsParentNode

  /// <summary>
  /// Fügt einen Stammknoten hinzu.
  /// </summary>
  /// <param name="path"> Der neue Pfad. </param>
  /// <returns> Der neue Stammknoten. </returns>
  public TreeNode AddRootNode(string path)
  {
    // prüfen, ob der Stammknoten an dieser Stelle schon vorhanden ist
    if (Nodes.ContainsKey(path))
    {
      // Root nodes are keyed by the path string as passed, so adding the same path twice returns
      // the existing node.
      return Nodes[path];
    } // End if
    // prüfen, ob der Pfad gültig und als ShellItem verfügbar ist
    ShellItem item = shellBrowser_.SearchShellItem(path);
    if (item == null)
    {
      return null;
    } // End if
    // Neuen Knoten anhängen
    TreeNode newNode = new TreeNode(path);
    newNode.Tag = item;
    newNode.Name = newNode.Text;
    if (item.HasSubfolder)
    {
      newNode.Nodes.Add(string.Empty);
    } // End if
    Nodes.Add(newNode);
    return newNode;
  } // End AddRootNode
  
  // 23.06.04 Nun abgestimmt auf Nutzung durch ShellBrowser.ShellItemUpdate (überladene Methode ExtendTreeNode(...))
  private bool ExtendTreeNode(TreeNode node, bool overwrite)
  {
    return ExtendTreeNode(node, overwrite, IntPtr.Zero);
  } // End ExtendTreeNode
  private bool ExtendTreeNode(TreeNode node, bool overwrite, IntPtr handle)
  {
    if (overwrite || !IsExtended(node))
    {
      ShellItem item = (ShellItem) node.Tag;
      shellBrowser_.UpdateCondition.ContinueUpdate = false; // Das muß erledigt werden, und zwar bitte sofort (16.01.05), damit das Expandieren nicht durch ShellItemUpdate blockiert wird !
      if (item.Expand(false, true, handle))
      {
        this.BeginUpdate();
        node.Nodes.Clear();
        // Children are built in an array and added with one AddRange between BeginUpdate and
        // EndUpdate, so the tree repaints once rather than once per folder.
        TreeNode[] tNodes = new TreeNode[item.SubFolders.Count];
        for (int i = 0; i < tNodes.Length; i++)
        {
          tNodes[i] = new TreeNode(item.SubFolders[i].Text, item.SubFolders[i].ImageIndex, item.SubFolders[i].SelectedImageIndex);
          tNodes[i].Tag = item.SubFolders[i];
        if (item.SubFolders[i].HasSubfolder)
        {
          tNodes[i].Nodes.Add(string.Empty);
        } // End if
        // Name mirrors Text throughout this class, so ContainsKey, RemoveByKey and the Nodes[key]
        // indexer can find children by display name.
        tNodes[i].Name = tNodes[i].Text;
      } // End for 
      node.Nodes.AddRange(tNodes);
      this.EndUpdate();
        return true;
      }
      else
      {
        return false;
      } // End if
    }
    else
    {
      return true;
    } // End if
  } // End ExtendTreeNode

  private bool IsExtended(TreeNode node)
  {
    // A node counts as not yet loaded while its only child is an empty-text placeholder.
    // Placeholders are added wherever a folder has subfolders, so the expand glyph shows before
    // the real children are read.
    if (node.Nodes.Count == 1 && string.IsNullOrEmpty(node.Nodes[0].Text))
    {
      return false;
    } 
    else
    {
      return true;
    } // End if
  } // End IsExtended

  private ControlFolderViewSorter sorter_;
  public void SetSorting(bool sorting)
  {
    if (sorting)
    {
      this.TreeViewNodeSorter = sorter_;
    }
    else
    {
      this.TreeViewNodeSorter = null;
    }
  } // End SetSorting
#endregion

#region Öffentliche Eigenschaften
  /// <summary>
  /// Das Event der Stammordnerabfrage.
  /// </summary>
  public event AddPathNodeEventHandler OnAddPathNode = null;
  public delegate void AddPathNodeEventHandler(object sender, AddPathNodeEventArgs e);

  public event FolderContentChangedEventHandler FolderContentChanged = null;
  public delegate void FolderContentChangedEventHandler(object sender, FolderContentChangedEventArgs e);

  public event RemoveAblePathNodeEventHandler OnRemoveAblePathNode = null;
  public delegate void RemoveAblePathNodeEventHandler(object sender, RemoveAblePathNodeEventArgs e);

  public event RemovePathNodeEventHandler OnRemovePathNode = null;
  public delegate void RemovePathNodeEventHandler(object sender, RemovePathNodeEventArgs e);

  public event SelectedFolderChangedEventHandler SelectedFolderChanged = null;
  public delegate void SelectedFolderChangedEventHandler(object sender, SelectedFolderChangedEventArgs e);
#endregion

#region Event-Behandlung
  // 15.10.04 #36 TreeView nutzt Windows-System-Imageliste (dann wird FirstWindowsIconSmallIndex nicht mehr gebraucht)
  private void ControlFolderView_HandleCreated(object sender, EventArgs e)
  {
    ShellImageList.SetSmallImageList(this);
  } // End ControlFolderView_HandleCreated

  private void ControlFolderView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
  {
    ShellItem item = (ShellItem) e.Node.Tag;
    Cursor.Current = Cursors.WaitCursor;
    // A failed shell expansion cancels the expand and clears the placeholder, so the glyph
    // disappears instead of showing an empty branch.
    e.Cancel = ! ExtendTreeNode(e.Node, false);
    Cursor.Current = Cursors.Default;
    if (e.Cancel)
    {
      e.Node.Nodes.Clear();
    } // End if
  } // End ControlFolderView_BeforeExpand

  private void ControlFolderView_AfterSelect(object sender, TreeViewEventArgs e)
  {
    if (this.selectionChange_)
    {
      this.OnSelectedFolderChanged(new SelectedFolderChangedEventArgs(this.SelectedNode));
      // Only top-level nodes can be removed, whether added roots or the desktop node.
      if (this.SelectedNode.Parent == null)
      {
        this.removeMenuItem_.Enabled = true;
      }
      else
      {
        this.removeMenuItem_.Enabled = false;
      } // End if
      // Listeners are told whether removal is possible for the new selection.
      if (this.OnRemoveAblePathNode != null) this.OnRemoveAblePathNode(sender, new RemoveAblePathNodeEventArgs(this.removeMenuItem_.Enabled));
    } // Ende Test auf Eventauslösung
  } // End ControlFolderView_AfterSelect

  public void OnAddRoot(object sender, EventArgs e)
  {
    using (new OsWrapLocale())
    {
      if (this.browserDialog == null)
      {
        this.browserDialog = new FolderBrowserDialog();
        this.browserDialog.Description = TrtMsg.Get(TrtMsg.Group.Common, 10340, "Bibliotheksverzeichnis");
      } // End if
      // The dialog always starts at C:\, regardless of the previous choice.
      this.browserDialog.SelectedPath = @"C:\";
      if (this.browserDialog.ShowDialog(this) == DialogResult.OK)
      {
        // AddRootNode returns null for paths the shell cannot resolve: then nothing is selected
        // or raised.
        TreeNode node = this.AddRootNode(this.browserDialog.SelectedPath);
        if (node != null) this.SelectedNode = node;
        if (node != null && this.OnAddPathNode != null)
        {
          this.OnAddPathNode(this, new AddPathNodeEventArgs(this.browserDialog.SelectedPath));
        } // End if
      } // End if
    } // End using
  } // End OnAddRoot

  public void OnRemoveRoot(object sender, EventArgs e)
  {
    // For added roots, the node text is the path, which is what listeners receive.
    string path = this.SelectedNode.Text;
    this.Nodes.Remove(this.SelectedNode);
    this.removeMenuItem_.Enabled = false;
    if (this.OnRemovePathNode != null)
    {
      this.OnRemovePathNode(this, new RemovePathNodeEventArgs(path));
    } // End if 
  } // End OnRemoveRoot

  /// <summary>
  /// Löst das entsprechende Event aus.
  /// </summary>
  /// <param name="e"> Der EventArg. </param>
  private void OnSelectedFolderChanged(SelectedFolderChangedEventArgs e)
  {
    if (this.SelectedFolderChanged != null)
    {
      this.SelectedFolderChanged(this, e);
    } // End if
  } // End OnSelectedFolderChanged


  /// <summary>
  /// Löst das entsprechende Event aus.
  /// </summary>
  /// <param name="e"> Der EventArg. </param>
  private void OnFolderContentChanged(FolderContentChangedEventArgs e)
  {
    if (this.FolderContentChanged != null)
    {
      this.FolderContentChanged(this, e);
    } // End if
  } // End OnFolderContentChanged
#endregion

#region externe Methoden
  public string SelectedPath()
  {
    if (this.SelectedNode != null)
    {
      // An empty string means nothing is selected.
      return ((ShellItem)SelectedNode.Tag).Path;
    }
    else
    {
      return "";
    } // End if
  } // End SelectedPath

  /// <summary> 
  ///  Wählt (öffnet) den im Pfad übergebenen Ordner.
  /// </summary>
  /// <param name="path"> Der zu öffnende Ordner. </param>
  /// <param name="expandNode"> Wahr, wenn der übergeordnete Ordner geöffnet werden soll. </param>
  /// <returns> Den zu öffnenden Knoten, bzw. null, wenn der Pfad nicht gefunden wird. </returns>
  public TreeNode SelectPath(string path, bool expandNode)
  {
    // PFAD STIMMIG?
    if (string.IsNullOrEmpty(path))
    {
      return null;
    } // End if
    // EXISTENZ?
    if (this.PathExists(path))
    {
      Cursor.Current = Cursors.WaitCursor;
      // PFADDYNAMIK ÜBER TREEVIEW
      string cleanPath = this.ConvertPath(path);
      TreeNode searchNode = this.desktopNode_;
      // UNC paths are searched under the network node. "\\srv\share" loses its two leading
      // backslashes and splits into "srv" and "share".
      if (cleanPath.StartsWith(@"\\") && this.networkNode_ != null)
      {
        searchNode = this.networkNode_;
        this.ExtendTreeNode(this.networkNode_, false); // 14.01.05 Inhalt des Arbeitsplatzes erweitern
        cleanPath = cleanPath.Remove(0, 2);
      } // End if
      string[] pathElements = cleanPath.Split('\\');
      TreeNode selectNode = null;
      // A first element "desktop" maps straight to the desktop node.
      if (string.Compare(pathElements[0], "desktop", true) == 0)
      {
        selectNode = this.desktopNode_;
      }
      else
      {
        if (searchNode != null && searchNode.Nodes.ContainsKey(pathElements[0]))
        {
          selectNode = searchNode.Nodes[pathElements[0]];
          this.ExtendTreeNode(selectNode, false); // 14.01.05 Inhalt des Arbeitsplatzes erweitern
        }
        else if (myCompNode_ != null)
        {
          if (string.Compare(pathElements[0], myCompNode_.Text, true) == 0)
          {
            selectNode = myCompNode_;
          }
          else
          {
            // Drive items carry paths like "C:\", but ConvertPath strips the trailing backslash,
            // so it is added back before comparing. For example, "C:\Windows" splits into "C:" and
            // "Windows", and "C:" is compared as "C:\".
            if (pathElements[0].Length > 0 && pathElements[0][pathElements[0].Length -1] == ':')
            {
              pathElements[0] += @"\";
            } // End if
            foreach (TreeNode tn in this.myCompNode_.Nodes)
            {
              if (string.Compare(pathElements[0], ((ShellItem)tn.Tag).Path, true) == 0)
              {
                selectNode = tn;
                this.ExtendTreeNode(selectNode, false); // 14.01.05 Inhalt des Arbeitsplatzes erweitern
                break;
              } // End if
            } // End foreach
          } // End if
        } // End if
      } // End if
      if (selectNode == null)
      {
        this.EndUpdate();
        Cursor.Current = Cursors.Default;
        return null;
      } // End if
      // BAUM UNTER WURZEL ERWEITERN
      for (int i = 1; i < pathElements.Length; i++) // Suche im Baum!
      {
        if (pathElements[i].Length == 0) // doubled backslash
        {
          continue;
        } // End if
        if (pathElements[i][pathElements[i].Length -1] == ':')
        {
          pathElements[i] += @"\";
        } // End if
        bool nodeFound = false;
        // Each level is matched case-insensitively on node text. The matched node is loaded at
        // once, so the next element can be found among its children.
        foreach (TreeNode tn in selectNode.Nodes)
        {
          if (string.Compare(pathElements[i], tn.Text, true) == 0)
          {
            selectNode = tn;
            nodeFound = true;
            break;
          } // End if
        } // End foreach
        if (! nodeFound)
        {
          this.EndUpdate();
          Cursor.Current = Cursors.Default;
          return null;
        } // End if
        this.ExtendTreeNode(selectNode, false); // 14.01.05 Inhalt des letzten bestätigten Knotens erweitern
      } // End if
      Cursor.Current = Cursors.Default;
      // PFAD VERFOLGUNG 03.09.04
      if (expandNode)
      {
        // Every ancestor is expanded, so the chosen node is shown in the view and not just loaded.
        for (TreeNode tn = selectNode; tn != null; tn = tn.Parent)
        {
          tn.Expand();
        } // End for
        selectNode.EnsureVisible();
      } // End if
      this.SelectedNode = selectNode;
      return selectNode;
    } // Ende Existenztest
    // Pfadtest nicht bestanden
    return null;      
  } // End SelectPath

  private string ConvertPath(string path)
  {
    if (string.IsNullOrEmpty(path))
    {
      return path;
    } // End if
    string clean = path.Trim();
    // A path of this file system ("/home/a") becomes its drive "/" followed by backslash-separated
    // folders ("/\home\a"), the form the lookups below split.
    if (clean.StartsWith("/"))
    {
      clean = "/" + clean.Replace('/', '\\');
    } // End if
    // A leading My Computer segment is cut off, so the path starts with the drive or folder name
    // that SelectPath and PathExists look up.
    if (clean.StartsWith(string.Format(@"{0}\", this.shellBrowser_.MyComputerName), false, System.Globalization.CultureInfo.InstalledUICulture) && clean.Length > 12)
    {
      clean = clean.Substring(clean.IndexOf('\\') + 1);
    } // End if
    // Together with the next check, one trailing backslash is removed in every case. "D:\Data\"
    // becomes "D:\Data", and "C:\" becomes "C:". SelectPath and PathExists add the drive backslash
    // back.
    if (!clean.EndsWith(@":\") && clean.EndsWith(@"\"))
    {
      clean = clean.Substring(0, clean.Length - 1);
    } // End if
    if (clean.EndsWith(@"\"))
    {
      clean = clean.Substring(0, clean.Length - 1);
    } // End if
    return clean;
  } // End ConvertPath

  private bool PathExists(string path)
  {
    bool ret = false; 
    using (new OsWrapLocale())
    {
    string realpath = ConvertPath(path);
    if (string.IsNullOrEmpty(realpath))
    {
      return false;
    } // End if
    // The literal "desktop" is accepted case-insensitively and is matched against the argument as
    // passed.
    if (string.Compare(path, "desktop", true) == 0)
    {
      return true;
    } // End if
    string[] pathElements = realpath.Split('\\');
    for (int i = 0; i < pathElements.Length; i++)
    {
      bool childFound = false;
      // Each leading element that names a desktop or My Computer child is replaced by that item's
      // real path. The loop stops at the first element that is neither, leaving later elements as
      // text.
      if (shellBrowser_.DesktopItem.SubFolders.Contains(pathElements[i]))
      {
        pathElements[i] = ShellItem.GetRealPath(shellBrowser_.DesktopItem.SubFolders[pathElements[i]]);
        childFound = true;
      }
      else 
      {
        ShellItem myComputer = shellBrowser_.DesktopItem.SubFolders[shellBrowser_.MyComputerName];
        if (myComputer.SubFolders.Contains(pathElements[i]))
        {
          pathElements[i] = ShellItem.GetRealPath(myComputer.SubFolders[pathElements[i]]);
          childFound = true;
        } // End if
      } // End if
      if (!childFound)
      {
        break;
      } // End if
    } // End for
    realpath = string.Join(@"\", pathElements);
    if (realpath.EndsWith(":")) // z.B. FTP-URLs erwarten nach Aufbereitung noch ein '\' (bisher hat nur die Laufwerkskennung ohne weitere Adressierung gefehlt) a) 03.06.05
        realpath += @"\";
    ShellAPI.SHFILEINFO fi = new ShellAPI.SHFILEINFO();
    // Existence is tested by asking the shell for a display name; a non-zero return means the path
    // resolved. The return is a success flag, not memory to free.
    IntPtr ptr = ShellAPI.SHGetFileInfo(realpath, 0, ref fi, ShellAPI.cbFileInfo, ShellAPI.SHGFI.SHGFI_DISPLAYNAME);
    ret = ptr != IntPtr.Zero;
    } // End using
    return ret;
  } // End PathExists
#endregion

#region Designercode
  /// <summary> 
  /// Erforderliche Designervariable.
  /// </summary>
  private System.ComponentModel.IContainer components;

  /// <summary> 
  /// Verwendete Ressourcen bereinigen.
  /// </summary>
  protected override void Dispose( bool disposing )
  {
    if( disposing && (components != null) )
    {
      components.Dispose();
    } // End if
    base.Dispose( disposing );
  } // End Dispose

  private void InitializeComponent()
  {
    this.SuspendLayout();
    // 
    // ControlFolderView
    // 
    this.HideSelection = false;
    this.ResumeLayout(false);
  }
#endregion
} // End ControlFolderView

/// <summary>
/// Sorter installed by SetSorting. It orders sibling nodes through their ShellItem tags.
/// </summary>
internal class ControlFolderViewSorter : IComparer
{
  public int Compare(object x, object y)
  {
    // 15.10.04 #36 bei der Windows-Systemimageliste nicht mehr 2 Eigenschaften zum Sortieren (IsFolder mehr nicht nötig!)
    TreeNode node1 = x as TreeNode;
    TreeNode node2 = y as TreeNode;
    if (node1.Tag != null && node2.Tag != null)
    {
      // Tagged nodes sort by ShellItem.CompareTo. Untagged ones, such as the empty placeholders,
      // sort before them.
      return ((ShellItem) node1.Tag).CompareTo(node2.Tag);
    } 
    else if (node1.Tag != null)
    {
      return 1;
    }
    else if (node2.Tag != null)
    {
      return -1;
    }
    else
    {
      return 0;
    } // End if
  } // End Compare
} // End ControlFolderViewSorter

// 02.07.04 -- #10 ToolTips im Kontextmenü zur Menüauswahl
public class ContextMenuMouseHoverEventArgs : System.EventArgs
{
  public ContextMenuMouseHoverEventArgs(string info)
  {
    this.info = info;
  } // End ContextMenuMouseHoverEventArgs

  public string ContextMenuItemInfo { get { return info; } }
  private string info;
} // End ContextMenuMouseHoverEventArgs
} // End namespace
