/*
 * Keeps a tree view's selection in its own list, m_coll, instead of the single native
 * SelectedNode, so several nodes can be selected at once. OnClick rebuilds that list from plain,
 * Ctrl and Shift clicks, using m_firstNode as the anchor for Shift ranges. Selection is shown by
 * recoloring each node's BackColor and ForeColor. OnAfterSelect clears the native selection while
 * MultiSelect is on. Nodes in the list are cast to MultiSelTreeNode, whose State supplies the text
 * color that unpainting restores.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;


namespace utilUIDotNet.Controls.Basic
{
    /// <summary>
    /// Summary description for MultiselectTree.
    /// </summary>
    public class MultiSelTreeView : TreeView
    {

        public delegate void SelectionChangedHandler();

        /// <summary>
        /// Raised through OnSelectionChanged by OnClick and the FirstSelectedNode setter; the
        /// SelectedNodes setter does not raise it.
        /// </summary>
        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Wird nach AfterSelect von MultiselectTree ausgelöst.")]
        public event SelectionChangedHandler SelectionChanged;

        /// <summary>
        /// Selected nodes in insertion order; element 0 is what FirstSelectedNode returns.
        /// </summary>
        protected ArrayList m_coll;
        /// <summary>
        /// Anchor for Shift ranges; set to the clicked node by plain and Shift clicks, left
        /// unchanged by Ctrl clicks.
        /// </summary>
        protected TreeNode m_firstNode;
        protected TreeNode m_lastNode;

        /// <summary>
        /// Defaults to true in the constructor; when false, IsSelected always answers false and
        /// OnAfterSelect keeps the native selection.
        /// </summary>
        public bool MultiSelect { get; set; }

        public MultiSelTreeView()
        {
            m_coll = new ArrayList();
            MultiSelect = true;
        }


        /// <summary>
        /// Matches by Tag equality rather than node identity, so any listed node sharing the same
        /// Tag object counts, and two nodes with null Tags match each other.
        /// </summary>
        public bool IsSelected(TreeNode node)
        {
            if (MultiSelect && m_coll.Count > 0)
            {
                foreach (MultiSelTreeNode f in m_coll)
                {
                    if (f.Tag == node.Tag)
                        return true;
                }
            }
            return false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Up/Down replace the whole selection with the previous or next visible node; Expand
            // runs first, so Down from a collapsed parent moves into its first child.
            if (FirstSelectedNode != null)
            {
                if (e.KeyCode == Keys.Down)
                {
                    FirstSelectedNode.Expand();
                    FirstSelectedNode = FirstSelectedNode.NextVisibleNode;
                    FirstSelectedNode.EnsureVisible();
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Up)
                {
                    FirstSelectedNode.Expand();
                    FirstSelectedNode = FirstSelectedNode.PrevVisibleNode;
                    FirstSelectedNode.EnsureVisible();
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }

        public ArrayList SelectedNodes
        {
            get
            {
                return this.m_coll;
            }
            set
            {
                // The old nodes are unpainted before the swap. Clear() empties the previous list
                // object, unless it is the new one, so a caller still holding it sees it empty. The
                // new list is used as is, and SelectionChanged is not raised.
                RemovePaintFromNodes();
                if (!ReferenceEquals(this.m_coll, value))
                    this.m_coll.Clear();
                this.m_coll = value;
                PaintSelectedNodes();
            }
        }

        /// <summary>
        /// Setting null is ignored; any other node becomes the only selected node, is painted, and
        /// raises SelectionChanged.
        /// </summary>
        public TreeNode FirstSelectedNode
        {
            get
            {
                if (m_coll.Count > 0)
                    return (TreeNode)m_coll[0];
                else
                    return null;
            }
            set
            {
                if (value == null)
                    return;

                RemovePaintFromNodes();
                this.m_coll.Clear();
                m_coll.Add(value);
                PaintSelectedNodes();

                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Nodes.Find compares keys without regard to case, so the first pass counts the hits whose
        /// Name differs in case and the second copies only exact matches into an array of that
        /// size.
        /// </summary>
        public TreeNode[] FindNodes(string key)
        {
            int tn2 = 0;
            TreeNode[] tn3 = this.Nodes.Find(key, true);
            foreach (TreeNode t1 in tn3)
            {
                if (t1.Name != key)
                    tn2 = tn2 + 1;
            }

            TreeNode[] tn = new TreeNode[tn3.Length - tn2];
            int tn1 = 0;

            foreach (TreeNode t2 in tn3)
            {
                if (t2.Name == key)
                {
                    tn[tn1] = t2;
                    tn1 = tn1 + 1;
                }
            }
            return tn;
        }

        /// <summary>
        /// With several hits the first exact-case match wins, or null if none; a single hit is
        /// returned as is, even if its case differs; no hit returns null.
        /// </summary>
        public TreeNode FindNode(string key)
        {
            TreeNode tn = null;
            TreeNode[] tn2 = this.Nodes.Find(key, true);

            if (tn2.Length > 1)
            {
                foreach (TreeNode t2 in tn2)
                {
                    if (t2.Name == key)
                    {
                        tn = t2;
                        break;
                    }
                }
            }
            else if (tn2.Length == 1)
            {
                tn = tn2[0];
            }

            return tn;

        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // Equality with a single flag means Ctrl+Shift counts as neither and is handled like a
            // plain click.
            bool bCtrlKey = (ModifierKeys == Keys.Control);
            bool bShiftKey = (ModifierKeys == Keys.Shift);
            bool bChanged = false;
            MouseEventArgs mea = (MouseEventArgs)e;

            if (mea.Button == MouseButtons.Right)
                return;

            TreeViewHitTestInfo hitInfo = this.HitTest(mea.X, mea.Y);
            // A click on the indent, icon, button or empty space empties the selection and raises
            // SelectionChanged even if it was already empty.
            if (hitInfo.Location != TreeViewHitTestLocations.Label && hitInfo.Location != TreeViewHitTestLocations.RightOfLabel)
            {
                RemovePaintFromNodes();
                this.m_coll.Clear();
                OnSelectionChanged();
                return;
            }

            MultiSelTreeNode node = (MultiSelTreeNode)hitInfo.Node;
            if (node == null)
                return;

            RemovePaintFromNodes();
            // Ctrl toggles the clicked node in or out of the list and keeps the anchor.
            if (bCtrlKey)
            {
                if (!m_coll.Contains(node))
                {
                    m_coll.Add(node);
                    bChanged = true;
                }
                else
                {
                    m_coll.Remove(node);
                    bChanged = true;
                }
            }
            else
            {
                m_lastNode = node;
                // Shift adds a range to the existing selection without clearing it, then makes the
                // clicked node the new anchor.
                if (bShiftKey)
                {
                    Queue nodePath = new Queue();
                    TreeNode t1 = this.m_firstNode;
                    TreeNode t2 = node;
                    if (t1 != null)
                    {
                        // IsParent also returns true for the same node, so Shift-clicking the
                        // anchor itself takes this branch and adds just that node.
                        bool b1 = IsParent(m_firstNode, node);
                        if (!b1)
                        {
                            b1 = IsParent(t2, t1);
                            if (b1)
                            {
                                TreeNode tHelp = t1;
                                t1 = t2;
                                t2 = tHelp;
                            }
                        }
                        if (b1)
                        {
                            // Walks up from the descendant to the ancestor inclusive; e.g. anchor
                            // A and clicked grandchild C enqueue C, its parent, then A.
                            TreeNode parentNode = t2;
                            while (parentNode != t1.Parent)
                            {
                                if (!m_coll.Contains(parentNode))
                                    nodePath.Enqueue(parentNode);
                                parentNode = parentNode.Parent;
                            }
                        }
                        else
                        {
                            // Both nodes are roots or the clicked node is a sibling of the anchor;
                            // e.g. anchor index 4 and clicked index 1 are swapped, so indices 1 to
                            // 4 are enqueued, skipping nodes already listed.
                            if ((t1.Parent == null && t2.Parent == null) || (t1.Parent != null && t1.Parent.Nodes.Contains(t2)))
                            {
                                int i1 = t1.Index;
                                int i2 = t2.Index;
                                if (i2 < i1)
                                {
                                    TreeNode tHelp = t1;
                                    t1 = t2;
                                    t2 = tHelp;
                                    i1 = t1.Index;
                                    i2 = t2.Index;
                                }

                                TreeNode parentNode = t1;
                                while (i1 <= i2)
                                {
                                    if (!m_coll.Contains(parentNode))
                                        nodePath.Enqueue(parentNode);
                                    parentNode = parentNode.NextNode;
                                    i1++;
                                }
                            }
                            else
                            {
                                // Nodes in unrelated branches add only the two endpoints, nothing
                                // between them.
                                if (!m_coll.Contains(t1))
                                    nodePath.Enqueue(t1);
                                if (!m_coll.Contains(t2))
                                    nodePath.Enqueue(t2);
                            }
                        }
                    }
                    else
                    {
                        // With no anchor yet, Shift acts like a plain click; nodePath is empty, so
                        // the AddRange below adds nothing.
                        if (m_coll != null && m_coll.Count > 0)
                            m_coll.Clear();

                        m_coll.Add(node);
                        bChanged = true;
                    }
                    m_coll.AddRange(nodePath);
                    bChanged = true;
                    m_firstNode = node;
                }
                else
                {
                    // A plain click replaces the whole selection with the clicked node and sets
                    // the anchor.
                    if (m_coll != null && m_coll.Count > 0)
                        m_coll.Clear();
                    m_coll.Add(node);
                    bChanged = true;
                    m_firstNode = node;
                }
            }
            PaintSelectedNodes();
            if (bChanged)
                OnSelectionChanged();
        }

        /// <summary>
        /// Clearing the native SelectedNode keeps the TreeView's own highlight from competing with
        /// the list-based painting.
        /// </summary>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (MultiSelect)
                this.SelectedNode = null;
        }


        protected virtual void OnSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged();
        }

        /// <summary>
        /// Climbs from childNode through its Parent chain until parentNode is found or the root is
        /// passed.
        /// </summary>
        protected static bool IsParent(TreeNode parentNode, TreeNode childNode)
        {
            /// Wenn die Knoten übereinstinen ist mit "true" zu antworten
            if (parentNode == childNode)
                return true;
            /// Hinaufwandern vom ChildNode bis auf den Wurzelknoten. Wenn ParentKnoten gefunden ist mit "true" antworten sonst mit "false".
            TreeNode currentNode = childNode;
            bool bFound = false;

            while (!bFound && (currentNode != null))
            {
                currentNode = currentNode.Parent;
                bFound = (currentNode == parentNode);
            }
            return bFound;
        }

        protected void PaintSelectedNodes()
        {
            // BeginUpdate/EndUpdate batch the color changes into one redraw.
            this.BeginUpdate();
            foreach (TreeNode n in m_coll)
            {
                PaintSelectedNode(n);
            }
            this.EndUpdate();
        }

        public void PaintSelectedNode(TreeNode n)
        {
            if (n != null)
            {
                n.BackColor = System.Drawing.SystemColors.Highlight;
                n.ForeColor = System.Drawing.SystemColors.HighlightText;
            }
        }

        protected void RemovePaintFromNodes()
        {
            // Returns before BeginUpdate when nothing is selected, so no redraw is triggered.
            if (m_coll.Count == 0)
                return;
            this.BeginUpdate();
            foreach (TreeNode n in m_coll)
            {
                RemovePaintFromNode(n);
            }
            this.EndUpdate();
        }

        public void RemovePaintFromNode(TreeNode n)
        {
            if (n != null)
            {
                n.BackColor = System.Drawing.SystemColors.Window;
                // Restores the color from the node's State rather than a fixed one, so nodes
                // marked eSpecial turn blue again after being deselected.
                n.ForeColor = ((MultiSelTreeNode)n).StateForeColor;
            }
        }
    }

    public class MultiSelTreeNode : TreeNode
    {
        public enum eState
        {
            eNormal,
            eSpecial
        }

        private eState m_eState;

        /// <summary>
        /// Both colors are static, shared by every node.
        /// </summary>
        private static Color ms_normalColor = SystemColors.ControlText;

        private static Color ms_spezColor = Color.Blue;

        public eState State
        {
            get { return this.m_eState; }
            // ForeColor is updated at once, so a change of State shows even while the node is not
            // selected.
            set
            {
                m_eState = value;
                ForeColor = StateForeColor;
            }
        }

        public Color StateForeColor
        {
            get
            {
                if (m_eState == eState.eSpecial)
                    return ms_spezColor;
                else
                    return ms_normalColor;
            }
        }

        public MultiSelTreeNode() : base()
        {
            m_eState = eState.eNormal;
        }

        public MultiSelTreeNode(string sText) : base(sText)
        {
            m_eState = eState.eNormal;
        }
    }
}
