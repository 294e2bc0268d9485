/*
 * Exercises the folder tree, its wrapper user control and the file list against a fresh directory
 * tree under the temp folder. The constructor builds root with beta/inner, Alpha and gamma, and
 * Dispose closes the shared form and deletes the whole tree. Each test adds one control to the
 * single form, shows it, drives it through public members, events or reflection, and asserts on
 * node texts, selected paths, enabled states and thumbnail pixels. Several tests create or delete
 * folders or files while the form is up and then wait for the control to reflect the change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CutilDotNet.Shell;
using utilUIDotNet.Controls;
using utilUIDotNet.Controls.Basic;
using utilUIDotNet.UserControls.Basic;
using Xunit;

namespace utilUIDotNet.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own root folder and form
    /// and disposes them afterwards.
    /// </summary>
    public class FolderTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits without dashes, so every instance gets a
        /// separate folder and no run sees another's leftovers.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "folders" + Guid.NewGuid().ToString("N"));
        private readonly Form form = new Form { Size = new Size(400, 400) };

        public FolderTests()
        {
            // CreateDirectory also creates the missing parents, so this one call makes both beta
            // and its only subfolder inner. Later asserts depend on beta having exactly one child.
            Directory.CreateDirectory(Path.Combine(root, "beta", "inner"));
            // The mixed case of Alpha next to the lower-case beta and gamma is what the ordered
            // child lists in the sorting and selection asserts are compared against.
            Directory.CreateDirectory(Path.Combine(root, "Alpha"));
            Directory.CreateDirectory(Path.Combine(root, "gamma"));
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
            // The form is closed and disposed before the recursive delete, which also removes the
            // files and folders the tests added under root.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Depth-first, parent before its children, and the starting control excluded. This finds
        /// the dialog's OK button however deeply it is nested in panels.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

        /// <summary>
        /// Texts of the direct children only, in their current order, so assertions on the array
        /// also check the order.
        /// </summary>
        private static string[] Children(TreeNode node) => node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

        private ControlFolderView Show(ControlFolderView view)
        {
            // Docking to fill gives the view the form's whole client area, and showing the form
            // creates its window handle before the test uses the view.
            view.Dock = DockStyle.Fill;
            form.Controls.Add(view);
            form.Show();
            return view;
        }

        [Fact]
        public void TreeShowsTheRootsAndSelectsAPathWithItsRealSubFolders()
        {
            ControlFolderView view = Show(new ControlFolderView());
            var selected = new List<string>();
            // The handler is attached before RefreshTree so that the selection made during the
            // refresh is recorded as well.
            view.SelectedFolderChanged += (sender, e) => selected.Add(e.Path);
            view.RefreshTree(root);

            // The first top node is Desktop, with a child keyed "Computer" whose only child is
            // "/".
            TreeNode desktop = view.Nodes[0];
            Assert.Equal("Desktop", desktop.Text);
            TreeNode computer = desktop.Nodes["Computer"];
            Assert.NotNull(computer);
            Assert.Equal("/", Children(computer).Single());

            Assert.NotNull(view.SelectedNode);
            Assert.Equal(root, view.SelectedPath());
            Assert.Equal(root, selected.Last());
            // The node is expanded before its children are read; the asserted order is Alpha,
            // beta, gamma.
            view.SelectedNode.Expand();
            Assert.Equal(new[] { "Alpha", "beta", "gamma" }, Children(view.SelectedNode));
            // beta has not been expanded, yet it already holds exactly one child, matching its one
            // real subfolder inner.
            Assert.Single(view.SelectedNode.Nodes["beta"].Nodes);

            // SelectPath returns the node it selected, and returns null both for a folder that
            // doesn't exist and for an empty string.
            TreeNode inner = view.SelectPath(Path.Combine(root, "beta", "inner"), true);
            Assert.Equal("inner", inner.Text);
            Assert.Equal(Path.Combine(root, "beta", "inner"), view.SelectedPath());
            Assert.Null(view.SelectPath(Path.Combine(root, "missing"), true));
            Assert.Null(view.SelectPath("", true));

            // The shell's collapse notice for a folder while nothing is selected.
            TreeNode beta = inner.Parent;
            // Clearing the selection first means the handler runs with SelectedNode null, and the
            // test then checks that it stays null.
            view.SelectedNode = null;
            // The handler is non-public, so it is reached by reflection; if the name string stops
            // matching, GetMethod returns null and Invoke throws. The arguments are a null sender
            // and a Collapse update for beta's ShellItem, taken from the node's Tag.
            typeof(ControlFolderView).GetMethod("shellBrowser_ShellItemUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view,
                new object[] { null, new ShellItemUpdateEventArgs(null, (ShellItem)beta.Tag, ShellItemUpdateType.Collapse) });
            Assert.False(beta.IsExpanded);
            Assert.Null(view.SelectedNode);
        }

        [Fact]
        public void RootsAreAddedAndRemovedWithTheirEvents()
        {
            ControlFolderView view = Show(new ControlFolderView());
            view.RefreshTree(root);
            var removable = new List<bool>();
            string removed = null;
            // These handlers are attached after RefreshTree, so they record only selections and
            // removals made from here on.
            view.OnRemoveAblePathNode += (sender, e) => removable.Add(e.Removeable);
            view.OnRemovePathNode += (sender, e) => removed = e.Path;

            // Adding the same path twice gives back the same node rather than a second one; a path
            // that doesn't exist gives null.
            TreeNode added = view.AddRootNode(root);
            Assert.Same(added, view.AddRootNode(root));
            Assert.Null(view.AddRootNode(Path.Combine(root, "missing")));
            // A root added this way reports Removeable true when selected; Desktop's first child
            // reports false.
            view.SelectedNode = added;
            Assert.True(removable.Last());
            view.SelectedNode = view.Nodes[0].Nodes[0];
            Assert.False(removable.Last());

            // The add menu asks for a folder; the dialog's OK with no folder chosen adds nothing.
            view.SelectedNode = added;
            string asked = null;
            view.OnAddPathNode += (sender, e) => asked = e.Path;
            // A Windows Forms timer ticks through the message loop of this thread, so its ticks
            // reach the handler while a modal dialog opened by OnAddRoot is waiting.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // OpenForms is copied with ToList first, because clicking OK closes the dialog and
                // would change the collection during the loop.
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                    if (open.GetType().Name == "DialogForm")
                    {
                        // Stopping before the click keeps later ticks from searching for the
                        // dialog again.
                        timer.Stop();
                        Button ok = AllControls(open).OfType<Button>().First(b => b.Text == "OK");
                        ok.PerformClick();
                    }
            };
            timer.Start();
            view.OnAddRoot(view, EventArgs.Empty);
            timer.Dispose();
            // OK with no folder chosen raises no OnAddPathNode and leaves the added root selected.
            Assert.Null(asked);
            Assert.Same(added, view.SelectedNode);

            // The selected root is the one removed; its path comes back through OnRemovePathNode
            // and its node leaves the tree.
            view.OnRemoveRoot(view, EventArgs.Empty);
            Assert.Equal(root, removed);
            Assert.DoesNotContain(added, view.Nodes.Cast<TreeNode>());
        }

        [Fact]
        public void FoldersMadeAndDeletedOnDiskAppearAndDisappear()
        {
            ControlFolderView view = Show(new ControlFolderView());
            var changed = new List<string>();
            view.FolderContentChanged += (sender, e) => changed.Add(e.Path);
            view.RefreshTree(root);
            TreeNode node = view.SelectedNode;
            // The root node is expanded so its child nodes exist before folders change on disk.
            node.Expand();

            Directory.CreateDirectory(Path.Combine(root, "delta"));
            Assert.True(Ui.RunUntil(() => node.Nodes.ContainsKey("delta"), 5000));
            // A created folder is reported with its own path.
            Assert.Contains(Path.Combine(root, "delta"), changed);

            Directory.Delete(Path.Combine(root, "gamma"));
            Assert.True(Ui.RunUntil(() => !node.Nodes.ContainsKey("gamma"), 5000));
            // A deleted folder is reported with the path of its parent, here root, not with
            // gamma's path.
            Assert.Contains(root, changed);
        }

        [Fact]
        public void SortingOrdersFoldersByNameAndCanBeTurnedOff()
        {
            ControlFolderView view = Show(new ControlFolderView());
            view.RefreshTree(root);
            view.SelectedNode.Expand();
            // A fresh view already has a node sorter.
            Assert.NotNull(view.TreeViewNodeSorter);
            Directory.CreateDirectory(Path.Combine(root, "Aardvark"));
            Assert.True(Ui.RunUntil(() => view.SelectedNode.Nodes.ContainsKey("Aardvark"), 5000));
            // Sort is called explicitly so the assertion on position doesn't depend on where the
            // new node was first inserted.
            view.Sort();
            Assert.Equal("Aardvark", view.SelectedNode.Nodes[0].Text);
            // Turning sorting off clears TreeViewNodeSorter to null.
            view.SetSorting(false);
            Assert.Null(view.TreeViewNodeSorter);
        }

        [Fact]
        public void FolderViewWrapsTheTreeWithItsToolStripAndSizeToggle()
        {
            // The wrapper must pass RefreshTree, SelectPath and SelectedFolderChanged through to
            // its inner tree with the same paths.
            using (UserControlFolderView wrapper = new UserControlFolderView { Size = new Size(300, 200) })
            {
                form.Controls.Add(wrapper);
                form.Show();
                string selected = null;
                wrapper.SelectedFolderChanged += (sender, e) => selected = e.Path;
                wrapper.RefreshTree(root);
                Assert.Equal(root, wrapper.SelectedPath());
                Assert.Equal(root, selected);
                Assert.NotNull(wrapper.SelectPath(Path.Combine(root, "Alpha"), true));

                ControlToolStrip strip = wrapper.Controls.OfType<ControlToolStrip>().Single();
                // The strip holds two items: index 0 adds a root, index 1 removes one.
                Assert.Equal(2, strip.Items.Count);
                Assert.Equal("Hinzufügen...", strip.Items[0].ToolTipText);
                Assert.Equal("Klicken Sie hier, um die Ansicht zu reduzieren.", strip.TooltipText);

                // Remove follows the selected root through resizes, folded or not.
                ControlFolderView tree = wrapper.Controls.OfType<ControlFolderView>().Single();
                ToolStripItem remove = strip.Items[1];
                // A root added and selected in the inner tree enables remove; shrinking the
                // wrapper to the strip's height folds it and disables remove, and a later width
                // change plus full height enables it again.
                tree.SelectedNode = tree.AddRootNode(root);
                wrapper.Height += 20;
                Assert.True(remove.Enabled);
                wrapper.Height = strip.Height;
                Assert.False(remove.Enabled);
                wrapper.Width += 20;
                wrapper.Height = 200;
                Assert.True(remove.Enabled);

                // Size.Empty marks that no toggle was reported yet; after the picture box is
                // clicked, the reported size has the strip's height, i.e. the folded size.
                Size toggled = Size.Empty;
                wrapper.OnSizeChangedOnClick += (sender, e) => toggled = e.ChangedSize;
                ControlPictureBox picture = wrapper.Controls.OfType<ControlPictureBox>().Single();
                Ui.Raise(picture, "OnMouseClick", Ui.LeftButton());
                Assert.Equal(strip.Height, toggled.Height);
            }
        }

        [Fact]
        public void FileListShowsTheFolderFilesWithThumbnailsLoadedInTheBackground()
        {
            // The 40 by 20 PNG checks the thumbnail's aspect ratio; notes.txt is listed but not an
            // image, refused.txt is rejected by the validator, and other.dat falls outside the
            // filter.
            using (Bitmap picture = new Bitmap(40, 20))
                picture.Save(Path.Combine(root, "picture.png"), ImageFormat.Png);
            File.WriteAllText(Path.Combine(root, "notes.txt"), "no image");
            File.WriteAllText(Path.Combine(root, "refused.txt"), "refused");
            File.WriteAllText(Path.Combine(root, "other.dat"), "not listed");

            using (ControlFileListView list = new ControlFileListView { ThumbNailSize = 48, Spacing = new Size(4, 4) })
            {
                form.Controls.Add(list);
                form.Show();
                bool loaded = false;
                list.OnLoadComplete += (sender, e) => loaded = true;
                // The validator sets valid false only for refused.txt, so it is filtered out
                // although it matches *.txt.
                list.OnValidateFile += (string file, out bool valid) => valid = !file.EndsWith("refused.txt");
                list.OnSetToolTipText += (ControlFileListView item, string file, out string text) => text = "tip " + Path.GetFileName(file);
                // Filter and handlers are set before FolderName, because the items are asserted
                // right after FolderName is set, while the thumbnails arrive later through
                // OnLoadComplete.
                list.FileFilter = "*.png;*.txt";
                list.FolderName = root;

                // Two items remain, notes.txt ahead of picture.png, and each has the tooltip text
                // the handler built from the file name.
                Assert.Equal(new[] { "notes.txt", "picture.png" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
                Assert.Equal("tip picture.png", list.Items[1].ToolTipText);
                Assert.True(Ui.RunUntil(() => loaded, 5000));
                // After loading, every item's ImageIndex is above 0, so none keeps index 0.
                Assert.All(list.Items.Cast<ListViewItem>(), item => Assert.True(item.ImageIndex > 0));
                Assert.Equal(new Size(48, 48), list.LargeImageList.ImageSize);

                Image thumbnail = list.GetThumbNail(Path.Combine(root, "picture.png"));
                // 40 by 20 fitted into 48 scales by 48 / 40 = 1.2, giving 48 by 24 with the aspect
                // ratio kept.
                Assert.Equal(new Size(48, 24), thumbnail.Size);
                // A non-image file still gets a thumbnail; a file that doesn't exist gets null.
                Assert.NotNull(list.GetThumbNail(Path.Combine(root, "notes.txt")));
                Assert.Null(list.GetThumbNail(Path.Combine(root, "missing.png")));
            }
        }
    

        [Fact]
        public void FileListSwitchedWhileLoadingGivesEachFileItsOwnThumbnail()
        {
            string first = Path.Combine(root, "beta"), second = Path.Combine(root, "gamma");
            // A solid blue image goes into beta and a solid lime image into gamma, so a
            // thumbnail's centre pixel shows which folder it came from.
            foreach (var (folder, name, colour) in new[] { (first, "blue.png", Color.Blue), (second, "green.png", Color.Lime) })
                using (Bitmap picture = new Bitmap(40, 40))
                {
                    using (Graphics g = Graphics.FromImage(picture))
                        g.Clear(colour);
                    picture.Save(Path.Combine(folder, name), ImageFormat.Png);
                }
            // a_notes.txt sorts ahead of green.png, so gamma's listing starts with it where beta's
            // started with blue.png; a thumbnail from the first folder landing by position would
            // turn up there as blue.
            File.WriteAllText(Path.Combine(second, "a_notes.txt"), "no image");

            using (ControlFileListView list = new ControlFileListView { ThumbNailSize = 48, FileFilter = "*.png;*.txt" })
            {
                form.Controls.Add(list);
                form.Show();
                bool loaded = false;
                list.OnLoadComplete += (sender, e) => loaded = true;
                // FolderName is switched again at once, while beta's thumbnails may still be
                // loading.
                list.FolderName = first;
                list.FolderName = second;
                Assert.True(Ui.RunUntil(() => loaded, 5000));
                // Pixel (24, 24) is the centre of a 48 by 48 thumbnail, which a 40 by 40 image
                // scaled to fit covers completely.
                int Centre(string name) => ((Bitmap)list.LargeImageList.Images[list.Items.Cast<ListViewItem>()
                    .Single(item => item.Text == name).ImageIndex]).GetPixel(24, 24).ToArgb();
                Assert.NotEqual(Color.Blue.ToArgb(), Centre("a_notes.txt"));
                Assert.Equal(Color.Lime.ToArgb(), Centre("green.png"));
            }
        }
    }
}
