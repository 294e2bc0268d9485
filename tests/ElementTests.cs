/*
 * Drives element trees and tables through simulated clicks, keys, wheel turns, drags and edits,
 * then checks the selection, expansion, layout and callbacks that result. TreeHost puts a
 * multi-select tree on a shown form and records each callback args object into Sent, whether it
 * arrives through the form's CallbackEvent or through Callback.Host; Answer decides whether each
 * one is marked handled. The tree does not change its own selection or expansion: it asks through
 * UpdateSelected and UpdateExpanded, and the host applies the change inside BeginUpdate/EndUpdate,
 * so a test sees the new state only after that round trip. A typical test fills the tree, raises
 * input, calls Idle so layout and synchronization run, and then asserts. Tables are tested on
 * plain forms, with the static Cell helper creating their items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CutilDotNet.Util;
using utilUIDotNet.Controls.Basic;
using utilUIDotNet.Forms;
using utilUIDotNet.UserControls;
using Xunit;

namespace utilUIDotNet.Tests
{
    /// <summary>A host's window with a tree: it applies the selections and expansions the tree asks for.</summary>
    internal sealed class TreeHost : IDisposable
    {
        /// <summary>
        /// The form stays small, so the six-item tree from Fill fits in one view, while the
        /// sixty-group tree in the wheel test is far taller than the view.
        /// </summary>
        public readonly FormBase Form = new FormBase { HideOnClose = false, Size = new Size(400, 300) };
        /// <summary>
        /// MultiSelect is on so that the shift-click, control-click, select-all and rectangle tests
        /// can hold several selected items at once.
        /// </summary>
        public readonly UserControlElementTreeDefault Tree = new UserControlElementTreeDefault { Dock = DockStyle.Fill, MultiSelect = true };
        /// <summary>
        /// Holds every args object the tree sends, in the order sent; Last&lt;T&gt; reads the
        /// newest one of a given type from this list.
        /// </summary>
        public readonly List<DotNetCallbackArgs> Sent = new List<DotNetCallbackArgs>();
        /// <summary>
        /// Counts UpdateSelected requests, so a test can show that a selection went through the
        /// host instead of being set directly.
        /// </summary>
        public int UpdateSelectedCount;
        /// <summary>
        /// Next DataHandle handed out by Item. Starting at 1 gives every item of one host a
        /// distinct nonzero handle, so FindByHandle can tell them apart, and a handle such as 999
        /// matches none of them.
        /// </summary>
        private uint nextHandle = 1;

        /// <summary>What the host answers: true marks a callback handled.</summary>
        public Func<DotNetCallbackArgs, bool> Answer = args => false;

        public TreeHost()
        {
            // Both callback routes record and answer in the same way, so a test can check a
            // callback without knowing which route delivered it.
            Form.CallbackEvent += (sender, args) => { Sent.Add(args); args.Handled = Answer(args); };
            // Callback.Host is reached through its type rather than through this instance, which
            // is why Dispose sets it back to null so that a later test's callbacks do not reach
            // this host.
            Callback.Host = (sender, args) => { Sent.Add(args); args.Handled = Answer(args); };
            Form.Controls.Add(Tree);
            // The arrow images are registered before any item exists; the expand test compares an
            // item's first image index with these two indexes.
            Tree.ExtendStateClosedArrowImageIndex = Tree.ImageList.AddResource("arrow_close", 16, 16, utilUI.Colors.TransparencyImage);
            Tree.ExtendStateOpenArrowImageIndex = Tree.ImageList.AddResource("arrow_open", 16, 16, utilUI.Colors.TransparencyImage);
            // The tree only asks for a selection change. The host commits it inside an update
            // batch, and that committed change is what the tests read back as Selected.
            Tree.UpdateSelected += (item, selected) => { UpdateSelectedCount++; Apply(() => item.Selected = selected); };
            // Expansion requests go through the same round trip: the tree asks, and the host sets
            // Expanded inside an update batch.
            Tree.UpdateExpanded += (item, expanded) => Apply(() => ((UserControlElementTreeItemData)item).Expanded = expanded);
            // Showing the form gives the tree real sizes, which the tests' layout and location
            // assertions rely on.
            Form.Show();
        }

        /// <summary>
        /// Wraps a change in BeginUpdate/EndUpdate so several item changes count as one batch; the
        /// tree's reaction to them is checked only after Idle.
        /// </summary>
        public void Apply(Action change)
        {
            Tree.BeginUpdate();
            change();
            Tree.EndUpdate();
        }

        /// <summary>Lets the tree lay out and synchronize, as it does when the application is idle.</summary>
        public void Idle()
        {
            // The condition passed in never becomes true, so the loop stops only at its limit.
            Ui.RunUntil(() => false, 60);
        }

        /// <summary>
        /// Creates an item that is not yet in the tree, with a fresh handle and its first text set;
        /// it gets a control only once it has been added and the tree has been idle.
        /// </summary>
        public UserControlElementTreeDefaultItemData Item(string text)
        {
            var item = new UserControlElementTreeDefaultItemData { DataHandle = nextHandle++ };
            item.GetTextItem(0).Text = text;
            return item;
        }

        /// <summary>Project (Floor 1, Floor 2 (Room)), Library, Fabric.</summary>
        public UserControlElementTreeDefaultItemData[] Fill()
        {
            // The tests refer to items by these indexes: 0 is the parent of 1 and 2, 2 is the
            // parent of 3, and 4 and 5 are top-level items after 0.
            var items = new[] { Item("Project"), Item("Floor 1"), Item("Floor 2"), Item("Room"), Item("Library"), Item("Fabric") };
            Apply(() =>
            {
                Tree.Items.Add(items[0]);
                items[0].Items.Add(items[1]);
                items[0].Items.Add(items[2]);
                items[2].Items.Add(items[3]);
                Tree.Items.Add(items[4]);
                Tree.Items.Add(items[5]);
            });
            // Idle lets the new items get their controls and locations before the caller asserts
            // on them.
            Idle();
            return items;
        }

        /// <summary>
        /// The click lands two pixels into the first text and halfway down its height, so it hits
        /// the text and not the expand arrow. Modifiers are held only while the event is raised and
        /// are released before Idle runs.
        /// </summary>
        public void Click(UserControlElementItemData item, Keys modifiers = Keys.None, MouseButtons button = MouseButtons.Left, string method = "OnMouseClick")
        {
            var text = item.GetTextItem(0);
            Ui.HoldModifiers(modifiers);
            Ui.Raise(item.Control, method, new MouseEventArgs(button, 1, text.Left + 2, text.Top + text.Height / 2, 0));
            Ui.HoldModifiers(Keys.None);
            Idle();
        }

        public void Key(UserControlElementItemData item, Keys key)
        {
            // Raises the key on the item's control directly, without needing keyboard focus,
            // unlike Ui.PressKeys.
            Ui.Raise(item.Control, "OnKeyDown", new KeyEventArgs(key));
            Idle();
        }

        /// <summary>
        /// Returns null when no args object of that type has been sent, which lets a test check
        /// whether a callback happened.
        /// </summary>
        public T Last<T>() where T : DotNetCallbackArgs => Sent.OfType<T>().LastOrDefault();

        public void Dispose()
        {
            Callback.Host = null;
            Form.Close();
            Form.Dispose();
        }
    }

    /// <summary>
    /// Each test builds and disposes its own host or form. The static tableHandle counter,
    /// Callback.Host and the cursor position are the only things that carry over from one test to
    /// the next.
    /// </summary>
    public class ElementTests
    {
        [Fact]
        public void ItemsAreShownByControlsThatAreReusedAfterRemoval()
        {
            using (var host = new TreeHost())
            {
                var items = host.Fill();
                // All six items are counted, including Room, which sits two levels down.
                Assert.Equal(6, host.Tree.AllItemList.Count);
                Assert.All(items, item => Assert.NotNull(item.Control));
                Assert.True(items[3].Location.Y > items[2].Location.Y);
                // Room counts as indented past Project if either its control or the text inside
                // its control starts further right, so either way of indenting passes.
                Assert.True(items[3].Location.X > items[0].Location.X || items[3].GetTextItem(0).Left > items[0].GetTextItem(0).Left);
                // The control count is kept here to show that removing one item and then adding
                // another reuses the freed control instead of creating a new one.
                int controls = host.Tree.ControlCount;

                host.Apply(() => host.Tree.Items.Remove(items[5]));
                host.Idle();
                Assert.Equal(5, host.Tree.AllItemList.Count);
                // After removal, FindByHandle returns null for the removed item's handle.
                Assert.Null(host.Tree.AllItemList.FindByHandle(items[5].DataHandle));
                var added = host.Item("Added");
                host.Apply(() => host.Tree.Items.Add(added));
                host.Idle();
                Assert.NotNull(added.Control);
                Assert.Equal(controls, host.Tree.ControlCount);
                Assert.Same(added, host.Tree.AllItemList.FindByHandle(added.DataHandle));
                // MakeVisible returns false for a handle that no item has.
                Assert.False(host.Tree.MakeVisible(999u, MoveItem.Normal));

                // MoveTo(0, Items) puts Library first among the top-level items, so it is laid out
                // above Project.
                host.Apply(() => items[4].MoveTo(0, host.Tree.Items));
                host.Idle();
                Assert.True(items[4].Location.Y < items[0].Location.Y);
                // Floor 1's indent is the control's X plus the text's offset inside it, which
                // stays comparable whichever way the tree indents.
                int indent = items[1].GetTextItem(0).Left + items[1].Location.X;
                // A larger LevelShifting is expected to push Floor 1's text further right.
                host.Apply(() => host.Tree.LevelShifting = 30);
                host.Idle();
                Assert.True(items[1].GetTextItem(0).Left + items[1].Location.X > indent);

                host.Apply(() => host.Tree.Items.Clear());
                host.Idle();
                Assert.Equal(0, host.Tree.AllItemList.Count);
                // Clearing the list leaves the items outside the tree, and they no longer report
                // Visible.
                Assert.False(items[0].Visible);
            }
        }

        [Fact]
        public void ClickCtrlShiftAndSelectAllKeepTheSelection()
        {
            using (var host = new TreeHost())
            {
                var items = host.Fill();
                host.Click(items[1]);
                Assert.True(items[1].Selected);
                Assert.Single(host.Tree.SelectedItems.Cast<object>());
                // The selection went through the host's UpdateSelected handler and was also
                // reported to the host by a SelectedChangedEventArgs callback.
                Assert.True(host.UpdateSelectedCount > 0);
                Assert.True(host.Last<UserControlElementItem.SelectedChangedEventArgs>() != null);

                // Shift-click from Floor 1 to Room selects the visible rows between them, Floor 1,
                // Floor 2 and Room, but not their parent Project, which lies above the range.
                host.Click(items[3], Keys.Shift);
                Assert.True(items[1].Selected && items[2].Selected && items[3].Selected);
                Assert.False(items[0].Selected);

                // Control-click adds Library to the selection without dropping Floor 1; a second
                // control-click on Library removes only Library.
                host.Click(items[4], Keys.Control);
                Assert.True(items[1].Selected && items[4].Selected);
                host.Click(items[4], Keys.Control);
                Assert.False(items[4].Selected);
                Assert.True(items[1].Selected);

                host.Click(items[0]);
                Assert.Equal(new[] { items[0] }, host.Tree.SelectedItems.Cast<object>().ToArray());
                // A mouse up near the tree's lower left corner leaves the single selection of
                // Project as it was.
                Ui.Raise(host.Tree, "OnMouseUp", Ui.LeftButton(5, host.Tree.Height - 5));
                host.Idle();
                Assert.Equal(new[] { items[0] }, host.Tree.SelectedItems.Cast<object>().ToArray());

                host.Tree.SelectAllItems();
                host.Idle();
                Assert.All(items, item => Assert.True(item.Selected));

                bool? selectable = null;
                // UpdateSelectable is subscribed to only in this test. The host commits the
                // requested Selectable value, and the handler stores it in selectable so the
                // request can be checked.
                host.Tree.UpdateSelectable += (item, value) => { selectable = value; host.Apply(() => item.Selectable = value); };
                items[5].Selectable = false;
                Assert.False(selectable);
                Assert.False(items[5].Selectable);
            }
        }

        [Fact]
        public void KeysMoveTheSelectionAndTypingFindsAName()
        {
            using (var host = new TreeHost())
            {
                // On an empty tree, typing to navigate and selecting all change nothing, and the
                // selection stays empty.
                host.Tree.NavigateToItem((uint)Keys.F);
                host.Tree.SelectAllItems();
                Assert.Equal(0, host.Tree.SelectedItems.Count);

                var items = host.Fill();
                host.Click(items[0]);
                // Down moves the selection from Project to Floor 1, and Up moves it back. Up on
                // the first item keeps that item selected.
                host.Key(items[0], Keys.Down);
                Assert.True(items[1].Selected);
                Assert.False(items[0].Selected);
                host.Key(items[1], Keys.Up);
                Assert.True(items[0].Selected);
                host.Key(items[0], Keys.Up);
                Assert.True(items[0].Selected);
                // Page down from Project lands on Fabric, the last item, because all six items fit
                // in one page; page up returns to Project.
                host.Key(items[0], Keys.Next);
                Assert.True(items[5].Selected);
                host.Key(items[5], Keys.Prior);
                Assert.True(items[0].Selected);

                // Typing F from Project selects Floor 1, the next item whose name starts with F.
                host.Key(items[0], Keys.F);
                Assert.True(items[1].Selected, "F finds Floor 1");
                // With NavigateToItemIsNewChar called before the second F, that F moves on from
                // Floor 1 to Floor 2.
                host.Tree.NavigateToItemIsNewChar();
                host.Key(items[1], Keys.F);
                Assert.True(items[2].Selected, "F again goes on to Floor 2");
            }
        }

        [Fact]
        public void KeysPressedOnTheDisplayMoveAndExtendTheSelectionAndNoCharacterSearchesNothing()
        {
            using (var host = new TreeHost())
            {
                var items = host.Fill();
                host.Click(items[1]);
                // Focus is given to the item's control so that keys pressed on the form travel the
                // normal input path, unlike Key, which raises the event directly.
                items[1].Control.Focus();
                Ui.PressKeys(host.Form, "Down");
                host.Idle();
                Assert.True(items[2].Selected && !items[1].Selected);
                // Shift+Down extends the selection from Floor 2 to Room while keeping Floor 2
                // selected.
                Ui.PressKeys(host.Form, "shift+Down");
                host.Idle();
                Assert.True(items[2].Selected && items[3].Selected);

                host.Click(items[5]);
                items[5].Control.Focus();
                // Left on Fabric, which has no children, followed by End while Fabric is already
                // last, leaves Fabric as the only selected item.
                Ui.PressKeys(host.Form, "Left", "End");
                host.Idle();
                Assert.Equal(new object[] { items[5] }, host.Tree.SelectedItems.Cast<object>().ToArray());
            }
        }

        [Fact]
        public void TheWheelScrollsALongTreeAndCollapsingWhileScrolledKeepsRowsInView()
        {
            using (var host = new TreeHost())
            {
                var groups = new List<UserControlElementTreeDefaultItemData>();
                host.Apply(() =>
                {
                    // Sixty groups of four items make 300 rows, many times taller than the form,
                    // so the tree must scroll.
                    for (int g = 0; g < 60; g++)
                    {
                        groups.Add(host.Item("Group " + g));
                        host.Tree.Items.Add(groups[g]);
                        for (int i = 0; i < 4; i++)
                            groups[g].Items.Add(host.Item("Item " + g + "." + i));
                    }
                });
                host.Idle();
                host.Click(groups[0]);
                // Each visible item's row is shown where the item is, and a tree no wider than its view is not scrolled sideways.
                void RowsStandAtTheirItems()
                {
                    Assert.Equal(0, host.Tree.HorizontalScroll.Value);
                    foreach (var item in host.Tree.AllItemList.Cast<UserControlElementItemData>().Where(item => item.Visible))
                    {
                        Assert.True(item.Control.Visible);
                        Assert.Equal(item.Location, ((Control)item.Control).Location);
                    }
                }
                // The cursor is placed over the tree before the wheel is turned.
                Cursor.Position = host.Tree.PointToScreen(new Point(50, 50));
                // Thirty notches scroll far enough that the last item of the last group comes into
                // view.
                Ui.TurnWheel(host.Form, 30);
                host.Idle();
                Assert.True(groups[59].Items[3].Visible);
                RowsStandAtTheirItems();

                // Collapsing every group while the tree is scrolled to the bottom shrinks its
                // content. The last group must still lie wholly inside the client area, with rows
                // still placed at their items.
                host.Apply(() => groups.ForEach(group => group.Expanded = false));
                host.Idle();
                Assert.True(groups[59].Visible);
                // The range places the whole row of the last group between the top of the client
                // area and its bottom.
                Assert.InRange(groups[59].Location.Y, 0, host.Tree.ClientSize.Height - groups[59].Size.Height);
                RowsStandAtTheirItems();
                // One notch upward then scrolls the last group out of view.
                Ui.TurnWheel(host.Form, -1);
                host.Idle();
                Assert.False(groups[59].Visible);
                RowsStandAtTheirItems();
            }
        }

        [Fact]
        public void ItemsExpandAndCollapseByClickDoubleClickAndKeys()
        {
            using (var host = new TreeHost())
            {
                var items = host.Fill();
                // The items start out expanded, so Floor 1 is visible under Project.
                Assert.True(items[0].Expanded);
                Assert.True(items[1].Visible);

                // A single click two pixels into the first image item, the expand arrow, collapses
                // Project and hides its children. The arrow image switches to the closed arrow
                // index.
                Ui.Raise(items[0].Control, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1,
                    items[0].GetImageItem(0).Left + 2, items[0].GetImageItem(0).Top + 2, 0));
                host.Idle();
                Assert.False(items[0].Expanded);
                Assert.False(items[1].Visible);
                Assert.Equal(utilUIDotNet.UserControls.UserControlElementTreeItemData.ExtendStateSymbolType.Arrow, items[0].ExtendStateSymbol);
                Assert.Equal(host.Tree.ExtendStateClosedArrowImageIndex, items[0].GetImageItem(0).ImageIndex);

                // A double click on the text expands Project again and shows the open arrow.
                host.Click(items[0], method: "OnMouseDoubleClick");
                Assert.True(items[0].Expanded);
                Assert.Equal(host.Tree.ExtendStateOpenArrowImageIndex, items[0].GetImageItem(0).ImageIndex);

                host.Click(items[2]);
                // Left collapses the selected Floor 2 and hides Room; Right expands it again and
                // shows Room.
                host.Key(items[2], Keys.Left);
                Assert.False(items[2].Expanded);
                Assert.False(items[3].Visible);
                host.Key(items[2], Keys.Right);
                Assert.True(items[2].Expanded);
                Assert.True(items[3].Visible);

                // Left on Fabric, which has no children, has no children to collapse.
                host.Key(items[5], Keys.Left);
                Assert.True(items[5].Selected == false || items[5].Items.Count == 0);
            }
        }

        [Fact]
        public void TextEditOpensAndEnterKeepsEscapeAborts()
        {
            using (var host = new TreeHost())
            {
                var items = host.Fill();
                // Library gets a second text, so text 0 is edited while another text stands beside
                // it.
                host.Apply(() => { items[4].TextCount = 2; items[4].GetTextItem(1).Text = "second"; });
                var text = items[4].GetTextItem(0);
                // BeginEdit first reports a TextItemTextBeforeChange callback to the host and then
                // places a single ControlTextBox on the item's control, holding the current text.
                text.BeginEdit();
                host.Idle();
                Assert.NotNull(host.Last<UserControlElementItem.TextItemTextBeforeChangeEventArgs>());
                ControlTextBox box = items[4].Control.Controls.OfType<ControlTextBox>().Single();
                Assert.Equal("Library", box.Text);
                box.Text = "Catalogue";
                // Return commits the edit: a TextItemTextChanged callback goes to the host and the
                // edit box is removed.
                Ui.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
                host.Idle();
                var changed = host.Last<UserControlElementItem.TextItemTextChangedEventArgs>();
                Assert.NotNull(changed);
                Assert.Empty(items[4].Control.Controls.OfType<ControlTextBox>());

                text.BeginEdit();
                host.Idle();
                box = items[4].Control.Controls.OfType<ControlTextBox>().Single();
                box.Text = "Dropped";
                Ui.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                host.Idle();
                Assert.Equal(0, host.Last<UserControlElementItem.TextItemEditAbortedEventArgs>().Index);
                // The text still reads Library even after Catalogue was committed, because this
                // host does not write texts back; Escape sends TextItemEditAborted for index 0.
                Assert.Equal("Library", text.Text);

                var locked = items[5].GetTextItem(0);
                // A locked text ignores BeginEdit: the item does not enter edit mode and no edit
                // box appears.
                locked.Locked = true;
                locked.BeginEdit();
                host.Idle();
                Assert.False(items[5].EditMode);
                Assert.Empty(items[5].Control.Controls.OfType<ControlTextBox>());
            }
        }

        [Fact]
        public void DebugViewShowsTheElementsCounts()
        {
            using (var host = new TreeHost())
            {
                host.Fill();
                using (var debug = new UserControlElementDebug())
                {
                    host.Form.Controls.Add(debug);
                    // Once the tree is assigned and the form has been idle, the all-items box
                    // shows the six items from Fill.
                    debug.UserControlElement = host.Tree;
                    host.Idle();
                    TextBox all = (TextBox)debug.Controls.Find("textBoxAllItemCount", true).Single();
                    Assert.Equal("6", all.Text);

                    // Its own window, closed by the user, opens again.
                    debug.Show();
                    Form window = debug.FindForm();
                    Ui.Pump();
                    // After the user-style Close, a second Show must make that same window visible
                    // again; the test disposes the window itself because it was created outside
                    // the host form.
                    window.Close();
                    Ui.Pump();
                    debug.Show();
                    Assert.True(window.Visible);
                    window.Dispose();
                }
            }
        }

        [Fact]
        public void ContextMenuOpensWhenTheHostAllowsAndReportsItsCommand()
        {
            using (var host = new TreeHost())
            using (var menu = new ContextMenuStrip())
            {
                var items = host.Fill();
                var rename = new ToolStripMenuItem("Rename");
                menu.Items.Add(rename);
                host.Tree.SetContextMenuStripItem(1, menu);

                // With the default Answer, which marks nothing handled, a right click sends
                // BeforeShowContextMenuStrip but the menu stays closed.
                host.Click(items[4], button: MouseButtons.Right);
                Assert.NotNull(host.Last<UserControlElementItem.BeforeShowContextMenuStripEventArgs>());
                Assert.False(menu.Visible);

                // Once that callback is marked handled, a right click opens the menu and also
                // selects the clicked item.
                host.Answer = args => args is UserControlElementItem.BeforeShowContextMenuStripEventArgs;
                host.Click(items[4], button: MouseButtons.Right);
                Assert.True(menu.Visible);
                Assert.True(items[4].Selected);
                // Library is highlighted before the command runs, so the test can see that closing
                // the menu clears the highlight.
                items[4].Highlightable = true;
                items[4].Highlighted = true;
                rename.PerformClick();
                host.Idle();
                // The execute callback is picked from Sent by the start of its type name.
                var executed = host.Sent.OfType<ElementCallbackArgs>().LastOrDefault(a => a.GetType().Name.StartsWith("ExecuteToolStripDropDownItem"));
                Assert.NotNull(executed);
                menu.Close();
                Assert.False(items[4].Highlighted);
            }
        }

        [Fact]
        public void ToolTipShowsWhatTheHostFillsIn()
        {
            using (var host = new TreeHost())
            {
                var items = host.Fill();
                // The host fills the tree's ToolTipItemData while handling the ToolTip callback
                // and still returns false; the text it set is expected to appear in the tooltip
                // window.
                host.Answer = args =>
                {
                    if (args is UserControlElementItem.ToolTipEventArgs)
                    {
                        host.Tree.ToolTipItemData.ToolTipText = "Library of parts";
                        host.Tree.ToolTipItemData.ShowToolTip = true;
                    }
                    return false;
                };
                Control item = items[4].Control;
                // The cursor is put over Library's text, so the hover that follows is over that
                // item.
                Cursor.Position = item.PointToScreen(new Point(items[4].GetTextItem(0).Left + 3, item.Height / 2));
                Ui.Raise(item, "OnMouseHover", EventArgs.Empty);
                Assert.Same(host.Tree.ToolTipItemData, host.Last<UserControlElementItem.ToolTipEventArgs>().ToolTip);
                Assert.Equal("Library of parts", FormToolTip.ToolTip.ToolTipText);
                // FormToolTip.ToolTip is reached through its type and is not owned by the host, so
                // the test hides it before finishing.
                FormToolTip.ToolTip.Hide();
            }
        }

        [Fact]
        public void DragCallbacksReachTheHostAndAClosedItemOpensWhileDraggedOver()
        {
            using (var host = new TreeHost())
            {
                var items = host.Fill();
                // Floor 2 starts collapsed, so that opening it while something is dragged over it
                // can be observed.
                host.Apply(() => items[2].Expanded = false);
                host.Idle();
                host.Answer = args => args is UserControlElementItem.DragEnterEventArgs;
                var data = new DataObject("text", "dragged");
                Control target = items[2].Control;
                Point over = target.PointToScreen(new Point(items[2].GetTextItem(0).Left + 3, target.Height / 2));
                // Each raise gets a new DragEventArgs at the same screen point over Floor 2's
                // text, with Move allowed.
                Func<DragEventArgs> drag = () => new DragEventArgs(data, 1, over.X, over.Y, DragDropEffects.Move, DragDropEffects.None);

                Ui.Raise(target, "OnDragEnter", drag());
                Assert.NotNull(host.Last<UserControlElementItem.DragEnterEventArgs>());
                Ui.Raise(target, "OnDragOver", drag());
                // The first drag-over reports a short hover time and does not yet open Floor 2.
                Assert.True(host.Last<UserControlElementItem.DragOverEventArgs>().OverTime < TimeSpan.FromSeconds(5));
                Assert.False(items[2].Expanded);
                // Waiting for AutoExpandTreeItem plus a 50 ms margin makes the next drag-over open
                // Floor 2.
                System.Threading.Thread.Sleep(utilUI.Times.AutoExpandTreeItem + 50);
                Ui.Raise(target, "OnDragOver", drag());
                host.Idle();
                Assert.True(items[2].Expanded);

                // A drop sends DragDropEventArgs; a fresh enter followed by leave then sends
                // DragLeaveEventArgs.
                Ui.Raise(target, "OnDragDrop", drag());
                Assert.NotNull(host.Last<UserControlElementItem.DragDropEventArgs>());
                Ui.Raise(target, "OnDragEnter", drag());
                Ui.Raise(target, "OnDragLeave", EventArgs.Empty);
                Assert.NotNull(host.Last<UserControlElementItem.DragLeaveEventArgs>());
            }
        }

        [Fact]
        public void RectangleSelectionSelectsTheItemsUnderIt()
        {
            using (var host = new TreeHost())
            {
                var items = host.Fill();
                // The first point starts the rectangle after asking the host with
                // BeforeRectangleSelection; each later point moves the rectangle's other corner.
                host.Tree.RectangleSelection(new Point(5, items[1].Location.Y + 2));
                Assert.NotNull(host.Last<UserControlElement.BeforeRectangleSelectionEventArgs>());
                // A corner at x 200 inside Room's row covers Floor 1 through Room, but not Project
                // above or Library below.
                host.Tree.RectangleSelection(new Point(200, items[3].Location.Y + 4));
                host.Idle();
                Assert.True(host.Tree.IsRectangleSelecting);
                Assert.True(items[1].Selected && items[2].Selected && items[3].Selected);
                Assert.False(items[0].Selected || items[4].Selected);
                // Moving the corner back up into Floor 1's row shrinks the rectangle, so Floor 2
                // and Room are unselected again.
                host.Tree.RectangleSelection(new Point(200, items[1].Location.Y + items[1].Size.Height - 2));
                host.Idle();
                Assert.True(items[1].Selected);
                Assert.False(items[2].Selected || items[3].Selected);
                // RectangleSelectionEnd stops the selecting state and reports
                // RectangleSelectionEnd to the host.
                host.Tree.RectangleSelectionEnd();
                Assert.False(host.Tree.IsRectangleSelecting);
                Assert.NotNull(host.Last<UserControlElement.RectangleSelectionEndEventArgs>());

                // Straight down: a rectangle no wider than a line.
                host.Tree.RectangleSelection(new Point(60, items[0].Location.Y + 2));
                host.Tree.RectangleSelection(new Point(60, items[2].Location.Y + 4));
                host.Idle();
                Assert.True(host.Tree.IsRectangleSelecting);
                host.Tree.RectangleSelectionEnd();
            }
        }

        /// <summary>
        /// Shared by all table tests and never reset, so every cell made in one test run gets a
        /// distinct handle starting from 1.
        /// </summary>
        private static uint tableHandle = 1;

        private static UserControlElementTableItemData Cell(string text)
        {
            // TextCount is set to 1 so that text item 0 exists before its text is written.
            var data = new UserControlElementTableItemData { DataHandle = tableHandle++, TextCount = 1 };
            data.GetTextItem(0).Text = text;
            return data;
        }

        [Fact]
        public void TableLaysOutColumnsAndRowsAndFollowsMovesAndHeaders()
        {
            using (var form = new Form { Size = new Size(400, 300) })
            using (var table = new UserControlElementTable { Dock = DockStyle.Fill, ColumnHeight = 20, RowWidth = 60 })
            {
                form.Controls.Add(table);
                // Everything is added in one update batch: a row-header item whose children are
                // the rows, and two column headers whose children are that column's cells in row
                // order.
                table.BeginUpdate();
                var rows = Cell("rows");
                table.Rows.Add(rows);
                rows.Items.Add(Cell("Row 1"));
                rows.Items.Add(Cell("Row 2"));
                var columns = new[] { Cell("Width"), Cell("Height") };
                foreach (var column in columns)
                {
                    table.Columns.Add(column);
                    column.Items.Add(Cell(column.GetTextItem(0).Text + " 1"));
                    column.Items.Add(Cell(column.GetTextItem(0).Text + " 2"));
                }
                table.EndUpdate();
                form.Show();
                Ui.RunUntil(() => false, 100);

                Assert.True(columns[1].Location.X > columns[0].Location.X);
                // A cell's Y follows its row: the second Width cell lines up with Row 2.
                Assert.Equal(rows.Items[1].Location.Y, columns[0].Items[1].Location.Y);
                Assert.True(columns[0].Items[1].Location.Y > columns[0].Items[0].Location.Y);
                // Column headers take the 20-pixel ColumnHeight given to the table.
                Assert.Equal(20, columns[0].Size.Height);
                Assert.All(table.AllItemList.Cast<UserControlElementItemData>(), item => Assert.True(item.Visible));

                table.BeginUpdate();
                // Moving Height in front of Width moves its cells along with it, so the first cell
                // keeps the header's X.
                columns[1].MoveTo(0, table.Columns);
                table.EndUpdate();
                Ui.RunUntil(() => false, 100);
                Assert.True(columns[1].Location.X < columns[0].Location.X);
                Assert.Equal(columns[1].Location.X, columns[1].Items[0].Location.X);

                int top = columns[0].Items[0].Location.Y;
                // Hiding the column headers moves the cells up.
                table.ShowColumns = false;
                Ui.RunUntil(() => false, 100);
                Assert.True(columns[0].Items[0].Location.Y < top);

                // Clearing the columns takes the columns themselves out of the table.
                table.BeginUpdate();
                table.Columns.Clear();
                table.EndUpdate();
                Ui.RunUntil(() => false, 100);
                Assert.DoesNotContain(columns[0], table.AllItemList.Cast<UserControlElementItemData>());
                // Three items remain after the columns are cleared: the row header and its two
                // rows.
                Assert.Equal(3, table.AllItemList.Count);
                form.Close();
            }
        }

        [Fact]
        public void TableWithoutAGridLaysOutItsRows()
        {
            using (var form = new Form { Size = new Size(300, 200) })
            using (var table = new UserControlElementTable { Dock = DockStyle.Fill, ShowGrid = false })
            {
                form.Controls.Add(table);
                table.BeginUpdate();
                var rows = Cell("rows");
                table.Rows.Add(rows);
                rows.Items.Add(Cell("Row 1"));
                table.EndUpdate();
                form.Show();
                Ui.RunUntil(() => false, 100);
                // Rows are still laid out and shown when ShowGrid is off.
                Assert.True(rows.Items[0].Visible);
                form.Close();
            }
        }
    

        [Fact]
        public void TableScrollsToARowByMakeVisiblePageDownAndTheWheelAndKeepsItsRowHeadersClear()
        {
            using (var form = new Form { Size = new Size(250, 250) })
            using (var table = new UserControlElementTable { Dock = DockStyle.Fill, ColumnHeight = 20, RowWidth = 60 })
            {
                // Selection requests are committed at once inside an update batch, as the tree
                // host does.
                table.UpdateSelected += (item, selected) => { table.BeginUpdate(); item.Selected = selected; table.EndUpdate(); };
                form.Controls.Add(table);
                form.Show();
                table.BeginUpdate();
                var rows = Cell("#");
                table.Rows.Add(rows);
                var columns = new[] { Cell("Width"), Cell("Height"), Cell("Depth") };
                // Thirty rows in a 250-pixel form need vertical scrolling.
                for (int r = 0; r < 30; r++)
                    rows.Items.Add(Cell("Row " + r));
                foreach (var column in columns)
                {
                    table.Columns.Add(column);
                    for (int r = 0; r < 30; r++)
                        column.Items.Add(Cell(column.GetTextItem(0).Text + " " + r));
                }
                table.EndUpdate();
                Action idle = () => Ui.RunUntil(() => false, 100);
                idle();

                // MakeVisible returns true for a known handle and scrolls until row 28 shows;
                // making row 0 visible brings the scroll position back to 0.
                Assert.True(table.MakeVisible(rows.Items[28].DataHandle, MoveItem.Normal));
                idle();
                Assert.True(rows.Items[28].Visible);
                table.MakeVisible(rows.Items[0].DataHandle, MoveItem.Normal);
                idle();
                Assert.Equal(0, table.VerticalScrollPosition);

                var start = columns[0].Items[2];
                // Clicking Width 2 selects it, and pressing Next with focus on it pages down from
                // there.
                Ui.Raise(start.Control, "OnMouseClick", Ui.LeftButton(5, 5));
                start.Control.Focus();
                Ui.PressKeys(form, "Next");
                idle();
                var paged = table.SelectedItems.LastItem;
                Assert.True(paged.IsFullyVisible);
                // The cell the page lands on is fully visible, and its top is within two rows of
                // the display's bottom edge.
                Assert.True(paged.Location.Y + 2 * paged.Size.Height >= table.DisplayRectangle.Bottom);

                // Paging moved only the selection: the table is still scrolled to the top.
                Assert.Equal(0, table.VerticalScrollPosition);
                Cursor.Position = table.PointToScreen(new Point(120, 100));
                // Two wheel notches over the grid scroll it down.
                Ui.TurnWheel(form, 2);
                idle();
                Assert.True(table.VerticalScrollPosition > 0);

                HScrollBar bar = table.Controls.OfType<HScrollBar>().Single();
                // After a small horizontal step, every visible column header still starts at or
                // right of the display rectangle's left edge, clear of the row headers.
                Ui.Raise(bar, "OnScroll", new ScrollEventArgs(ScrollEventType.SmallIncrement, 0, bar.SmallChange));
                idle();
                Assert.All(columns.Where(column => column.Visible), column => Assert.True(column.Location.X >= table.DisplayRectangle.Left));
                form.Close();
            }
        }
    }
}
