/*
 * Covers painting and input of the custom controls: buttons, flat buttons, labels, panels, picture
 * box, context menu, tool strips, tab control, font combo box, multi-select tree and image list
 * view. Paint renders a control off screen and tests compare single pixels, while input comes from
 * raised protected handlers, the real cursor position or clicks on tool strip items. Two tests
 * change static state shared by all tool strips, the renderer's style and the current visual
 * style, and set it back before they end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using utilUIDotNet.Controls;
using utilUIDotNet.Controls.Basic;
using utilUIDotNet.Forms;
using utilUIDotNet.UserControls.Basic;
using utilUIDotNet.Util;
using Xunit;

namespace utilUIDotNet.Tests
{
    public class PaintedControlTests
    {
        private static Bitmap Paint(Control control)
        {
            // The bitmap has the control's full size and belongs to the caller; tests that only
            // need the painting code to run dispose it right away.
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        private static void PutMouseOn(Control control)
        {
            // Moves the real cursor to the control's centre in screen coordinates, e.g. (30, 12)
            // in a 60 by 24 button, for controls that check where the cursor is when the mouse
            // event arrives.
            Cursor.Position = control.PointToScreen(new Point(control.Width / 2, control.Height / 2));
        }

        [Fact]
        public void ButtonStylesPressedLookAndCancelledClick()
        {
            using (Form form = new Form())
            using (ControlButton button = new ControlButton { Size = new Size(91, 26) })
            {
                form.Controls.Add(button);
                form.Show();
                // FlatWithoutBorders maps to FlatStyle.Flat with a transparent back colour.
                button.ButtonStyle = ButtonStyles.FlatWithoutBorders;
                Assert.Equal(FlatStyle.Flat, button.FlatStyle);
                Assert.Equal(Color.Transparent, button.BackColor);

                // Pixel (10, 13) lies at the vertical middle of the 26-high button, near its left
                // edge; it must change while the button is pressed and come back after release.
                Color before = Paint(button).GetPixel(10, 13);
                Ui.Raise(button, "OnMouseDown", Ui.LeftButton());
                Color pressed = Paint(button).GetPixel(10, 13);
                Assert.NotEqual(before, pressed);
                Ui.Raise(button, "OnMouseUp", Ui.LeftButton());
                Assert.Equal(before, Paint(button).GetPixel(10, 13));

                int clicks = 0;
                button.Click += (sender, e) => clicks++;
                button.PerformClick();
                Assert.Equal(1, clicks);
                // A handler returning false cancels the click, so the count stays at 1.
                button.OnButtonClick += () => false;
                button.PerformClick();
                Assert.Equal(1, clicks);
                form.Close();
            }
        }

        [Fact]
        public void ButtonClicksOncePerEnter()
        {
            using (Form form = new Form())
            using (ControlButton button = new ControlButton { Size = new Size(91, 26) })
            {
                form.Controls.Add(button);
                form.Show();
                form.Activate();
                button.Focus();
                Ui.Pump();
                int clicks = 0;
                button.Click += (sender, e) => clicks++;
                // One Return press on the focused button gives exactly one Click.
                Ui.PressKeys(form, "Return");
                Assert.Equal(1, clicks);
                form.Close();
            }
        }

        [Fact]
        public void ButtonShowsItsToolTipOnHover()
        {
            using (Form form = new Form())
            using (ControlButton button = new ControlButton { Size = new Size(91, 26), TooltipText = "Does something" })
            {
                form.Controls.Add(button);
                form.Show();
                Ui.Pump();
                // The real cursor is placed on the button before the hover, and the visible
                // tooltip form must carry the button's TooltipText; after the leave no visible
                // tooltip with that text remains.
                PutMouseOn(button);
                Ui.Raise(button, "OnMouseHover", EventArgs.Empty);
                Assert.True(Ui.RunUntil(() => Application.OpenForms.OfType<FormToolTip>().Any(tip => tip.IsVisible && tip.ToolTipText == "Does something")));
                Ui.Raise(button, "OnMouseLeave", EventArgs.Empty);
                Assert.DoesNotContain(Application.OpenForms.OfType<FormToolTip>(), tip => tip.IsVisible && tip.ToolTipText == "Does something");
                form.Close();
            }
        }

        [Fact]
        public void FlatButtonClicksOnlyOnMouseUpInsideAndTogglesItsCheck()
        {
            using (Form form = new Form())
            using (ControlFlatButton button = new ControlFlatButton { Size = new Size(60, 24), CheckedState = ControlFlatButton.CheckedStates.Unchecked })
            {
                form.Controls.Add(button);
                form.Show();
                Ui.Pump();
                int clicks = 0;
                button.Click += (sender, e) => clicks++;

                // Down and up with the cursor inside give one click and switch Unchecked to
                // Checked.
                PutMouseOn(button);
                Ui.Raise(button, "OnMouseDown", Ui.LeftButton());
                Ui.Raise(button, "OnMouseUp", Ui.LeftButton());
                Assert.Equal(1, clicks);
                Assert.Equal(ControlFlatButton.CheckedStates.Checked, button.CheckedState);

                // A mouse-up with no mouse-down before it gives no click.
                Ui.Raise(button, "OnMouseUp", Ui.LeftButton());
                Assert.Equal(1, clicks);

                Ui.Raise(button, "OnMouseDown", Ui.LeftButton());
                // The cursor is moved to (-20, -20) relative to the button, outside it, before the
                // mouse-up, so that release gives no click either.
                Cursor.Position = button.PointToScreen(new Point(-20, -20));
                Ui.Raise(button, "OnMouseUp", Ui.LeftButton());
                Assert.Equal(1, clicks);
                form.Close();
            }
        }

        [Fact]
        public void FlatButtonPaintsEachStyleStateAndCheckWithItsResourceImage()
        {
            using (ControlFlatButton button = new ControlFlatButton { Size = new Size(60, 24), BackColor = Color.White, Text = "Go" })
            {
                // The named resource gives a 16 by 16 image, and ImageResourceName keeps the name.
                button.SetImageResource("open_16_", utilUI.Colors.TransparencyImage);
                Assert.Equal("open_16_", button.ImageResourceName);
                Assert.Equal(new Size(16, 16), button.Image.Size);

                Color normal = Paint(button).GetPixel(2, 2);
                // Paints every combination of Style, State and CheckedState so each drawing branch
                // runs; only that painting completes is checked here.
                foreach (ControlFlatButton.Styles style in Enum.GetValues(typeof(ControlFlatButton.Styles)))
                    foreach (ControlFlatButton.States state in Enum.GetValues(typeof(ControlFlatButton.States)))
                        foreach (ControlFlatButton.CheckedStates check in Enum.GetValues(typeof(ControlFlatButton.CheckedStates)))
                        {
                            button.Style = style;
                            button.State = state;
                            button.CheckedState = check;
                            Paint(button).Dispose();
                        }

                button.Style = ControlFlatButton.Styles.Standard;
                button.CheckedState = ControlFlatButton.CheckedStates.Off;
                button.State = ControlFlatButton.States.MouseOver;
                // Standard style, check off and the mouse over it paint the corner pixel (2, 2) as
                // RGB 217, 217, 217; back to Normal, it matches the first paint.
                Assert.Equal(Color.FromArgb(217, 217, 217), Paint(button).GetPixel(2, 2));
                button.State = ControlFlatButton.States.Normal;
                Assert.Equal(normal, Paint(button).GetPixel(2, 2));

                // An image first painted in AutoSize style shows in Standard style, and goes with null.
                using (Bitmap red = new Bitmap(16, 16))
                {
                    using (Graphics g = Graphics.FromImage(red))
                        g.Clear(Color.Red);
                    button.Style = ControlFlatButton.Styles.AutoSize;
                    button.Image = red;
                    Paint(button).Dispose();
                    button.Style = ControlFlatButton.Styles.Standard;
                    Point middle = new Point(button.Width / 2, button.Height / 2);
                    // The middle of the 60 by 24 button is (30, 12), where the red image must be
                    // drawn.
                    Assert.Equal(Color.Red.ToArgb(), Paint(button).GetPixel(middle.X, middle.Y).ToArgb());
                    button.Image = null;
                    Assert.NotEqual(Color.Red.ToArgb(), Paint(button).GetPixel(middle.X, middle.Y).ToArgb());
                }
            }
        }

        [Fact]
        public void LabelStyleAndColouredPanelBorder()
        {
            // In HorizontalLine style the red line runs through the middle row (y 10 of 20);
            // column 8 from row 0 to row 8 stays white, so the text is not drawn above the line
            // there.
            using (ControlLabel label = new ControlLabel { Size = new Size(40, 20), Style = ControlLabelStyle.HorizontalLine, ForeColor = Color.Red, BackColor = Color.White, Text = "WWW" })
            using (Bitmap painted = Paint(label))
            {
                Assert.Equal(Color.Red.ToArgb(), painted.GetPixel(20, 10).ToArgb());
                for (int y = 0; y < 9; y++)
                    Assert.Equal(Color.White.ToArgb(), painted.GetPixel(8, y).ToArgb());
            }

            using (ControlPanel panel = new ControlPanel { Size = new Size(40, 20), BackColor = Color.White, BorderColor = Color.Blue })
            {
                // FixedColored sets the base panel's border to None and draws the blue border
                // itself, seen at the left edge (0, 10); FixedSingle passes through to the base.
                panel.BorderStyle = utilUIDotNet.Controls.BorderStyle.FixedColored;
                Assert.Equal(System.Windows.Forms.BorderStyle.None, ((Panel)panel).BorderStyle);
                using (Bitmap painted = Paint(panel))
                    Assert.Equal(Color.Blue.ToArgb(), painted.GetPixel(0, 10).ToArgb());
                panel.BorderStyle = utilUIDotNet.Controls.BorderStyle.FixedSingle;
                Assert.Equal(System.Windows.Forms.BorderStyle.FixedSingle, ((Panel)panel).BorderStyle);
            }
        }

        [Fact]
        public void LabelRepaintedInPartShowsItsTextWhereItWas()
        {
            using (ControlLabel label = new ControlLabel { Size = new Size(120, 20), Text = "Hello world", ForeColor = Color.Black, BackColor = Color.White })
            using (Bitmap whole = Paint(label))
            using (Bitmap part = Paint(label))
            {
                var rightHalf = new Rectangle(60, 0, 60, 20);
                using (Graphics g = Graphics.FromImage(part))
                {
                    g.SetClip(rightHalf);
                    Ui.Raise(label, "OnPaintBackground", new PaintEventArgs(g, rightHalf));
                    Ui.Raise(label, "OnPaint", new PaintEventArgs(g, rightHalf));
                }
                for (int x = 0; x < 120; x++)
                    for (int y = 0; y < 20; y++)
                        Assert.Equal(whole.GetPixel(x, y), part.GetPixel(x, y));
            }
        }

        [Fact]
        public void PictureBoxShowsANamedResourceImage()
        {
            using (ControlPictureBox picture = new ControlPictureBox())
            {
                picture.ResourceImage = "mgr_folder_";
                // The named resource is loaded as a 16 by 16 image.
                Assert.Equal(new Size(16, 16), picture.Image.Size);
                picture.TooltipText = "Folder";
                Assert.Equal("Folder", picture.TooltipText);
            }
        }

        [Fact]
        public void ContextMenuIsTranslatedOnceWithTheMenuFontAndSharedRenderer()
        {
            using (ControlContextMenuStrip menu = new ControlContextMenuStrip())
            {
                menu.Items.Add("Open");
                // The menu uses the same font object and the same shared renderer instance as the
                // tool strips.
                Assert.Same(utilUI.Fonts.MenuFont, menu.Font);
                Assert.Same(ControlToolStrip.SharedRenderer, menu.Renderer);
                menu.Show(Point.Empty);
                menu.Close();
                // Showing and closing the menu leaves the item's text as it was added.
                Assert.Equal("Open", menu.Items[0].Text);
            }
        }

        [Fact]
        public void ToolStripOfEachItemKindIsPaintedByTheSharedRendererInEachStyle()
        {
            using (Form form = new Form())
            using (ControlToolStrip strip = new ControlToolStrip(new System.ComponentModel.Container()))
            {
                // Toggle data: command 2, image, text, tooltip, group 1 and checked true;
                // toggle.Checked sets the checked state of the item built for it below.
                var toggle = new ControlToolStripButtonToggleData(2, new Bitmap(16, 16), "Toggle", "toggles", 1, true);
                var data = new ControlToolStripItemData[]
                {
                    new ControlToolStripButtonData(1, new Bitmap(16, 16), "Button", "a button"),
                    new ControlToolStripSeparatorData(0),
                    toggle,
                    new ControlToolStripButtonDropdownData(3, new Bitmap(16, 16), "Drop", "drops", 5),
                    new ControlToolStripButtonSplitData(4, new Bitmap(16, 16), "Split", "splits", 5),
                    new ControlToolStripComboBoxData(6, "chooses"),
                };
                // Each data class reports its own item type.
                Assert.Equal(new[] { ToolStripItemType.Button, ToolStripItemType.Separator, ToolStripItemType.ToggleButton,
                    ToolStripItemType.DropdownButton, ToolStripItemType.SplitButton, ToolStripItemType.Combobox }, data.Select(d => d.Type).ToArray());

                var drop = new ControlToolStripDropDownButton { Text = "Drop" };
                drop.DropDownItems.Add(new ControlToolStripMenuItem { Text = "Child" });
                var split = new ControlToolStripSplitButton { Text = "Split" };
                split.DropDownItems.Add(new ControlToolStripMenuItem { Text = "Child" });
                // The items are built by hand and put into the data here, so the strip holds
                // exactly these items.
                data[0].Item = new ToolStripButton("Button");
                data[1].Item = new ToolStripSeparator();
                data[2].Item = new ToolStripButton("Toggle") { CheckOnClick = true, Checked = toggle.Checked };
                data[3].Item = drop;
                data[4].Item = split;
                data[5].Item = new ToolStripComboBox();
                strip.Items.AddRange(data.Select(d => d.Item).ToArray());
                form.Controls.Add(strip);
                form.Show();
                Assert.Same(ControlToolStrip.SharedRenderer, strip.Renderer);

                // Samples one pixel inside the item's left edge at its vertical middle; in every
                // style the plain button and the checked toggle must paint differently there.
                Func<Bitmap, ToolStripItem, Color> inside = (bitmap, item) => bitmap.GetPixel(item.Bounds.X + 1, item.Bounds.Y + item.Height / 2);
                foreach (ControlToolStripStyle style in Enum.GetValues(typeof(ControlToolStripStyle)))
                {
                    ControlToolStrip.SharedRenderer.ToolStripStyle = style;
                    Assert.Equal(style, ControlToolStrip.SharedRenderer.ToolStripColorTable.ToolStripStyle);
                    using (Bitmap painted = Paint(strip))
                        Assert.NotEqual(inside(painted, strip.Items[0]), inside(painted, strip.Items[2]));
                }
                // The shared renderer is static, so its style is set back to SunkRound after the
                // loop left it on the last enum value.
                ControlToolStrip.SharedRenderer.ToolStripStyle = ControlToolStripStyle.SunkRound;
                form.Close();
            }
        }

        [Fact]
        public void RendererFollowsTheVisualStyle()
        {
            // VisualStyle.Current is saved so the shared style can be set back at the end.
            VisualStyle old = utilUI.VisualStyle.Current;
            VisualStyle style = new VisualStyle();
            style.Set(VisualStyle.StyleKey.ToolBar_GradientDark, Color.DarkGreen);
            utilUI.VisualStyle.Change(style);
            // Changing the visual style reaches the shared renderer: ToolBar_GradientDark becomes
            // the color table's ToolStripGradientEnd.
            Assert.Equal(Color.DarkGreen, ControlToolStrip.SharedRenderer.ToolStripColorTable.ToolStripGradientEnd);
            utilUI.VisualStyle.Change(old);
        }

        [Fact]
        public void TabControlFindsAndRemovesPagesByControlOrHandle()
        {
            using (ControlTabControl tabs = new ControlTabControl())
            {
                Panel first = new Panel { Text = "First" }, second = new Panel();
                // With an empty title the page takes the control's Text, "First"; a page can be
                // added by handle as well as by control.
                Assert.Equal(0, tabs.AddPage(first, ""));
                Assert.Equal(1, tabs.AddPage(second.Handle, "Second"));
                // Another page with the title "Second" returns 1, the index of the existing page
                // with that title; the later TabCount of 1 after one removal shows no third page
                // was added.
                Assert.Equal(1, tabs.AddPage(new Panel(), "Second"));
                Assert.Equal("First", tabs.TabPages[0].Text);
                Assert.Equal(1, tabs.GetPageIndex(second.Handle));
                Assert.Equal(-1, tabs.GetPageIndex(new Panel()));

                tabs.RemovePage(second.Handle);
                Assert.Equal(1, tabs.TabCount);
                tabs.RemovePage(first);
                Assert.Equal(0, tabs.TabCount);
                // A null control adds nothing and returns -1.
                Assert.Equal(-1, tabs.AddPage((Control)null, "none"));
            }
        }

        [Fact]
        public void FontComboBoxListsInstalledFamiliesAndSelectsOne()
        {
            using (Form form = new Form())
            using (ControlFontComboBox fonts = new ControlFontComboBox())
            {
                form.Controls.Add(fonts);
                // Every installed family is added, one item each; an empty name is rejected with
                // -1.
                foreach (FontFamily family in FontFamily.Families)
                    fonts.AddItem(family);
                Assert.Equal(FontFamily.Families.Length, fonts.Items.Count);
                Assert.Equal(-1, fonts.AddItem(""));
                fonts.AddHeader(0, "Installed");
                form.Show();

                string name = FontFamily.Families.Last().Name;
                // After the header at 0, the last index still holds the last family, whose name
                // both SelectedFontName and SelectedFont report.
                fonts.SelectedIndex = fonts.Items.Count - 1;
                Assert.Equal(name, fonts.SelectedFontName);
                Assert.Equal(name, fonts.SelectedFont.FontFamily.Name);
                // -1 is ignored: the last item stays selected.
                fonts.SelectedIndex = -1;
                Assert.Equal(fonts.Items.Count - 1, fonts.SelectedIndex);

                // Opening and closing the drop-down runs the painting of the listed items.
                fonts.DroppedDown = true;
                Ui.Pump();
                fonts.DroppedDown = false;
                form.Close();
            }
        }

        [Fact]
        public void TreeViewSelectsSeveralNodesWithCtrlAndShift()
        {
            using (Form form = new Form())
            using (ControlTreeView tree = new ControlTreeView { Dock = DockStyle.Fill, MultiSelect = true, FolderStyle = true })
            {
                var nodes = Enumerable.Range(0, 4).Select(i => new MultiSelTreeNode("Node " + i)).ToArray();
                tree.Nodes.AddRange(nodes);
                form.Controls.Add(tree);
                form.Show();
                Ui.Pump();
                int changes = 0;
                tree.SelectionChanged += () => changes++;
                // The modifier is given for this one click and reset to Keys.None after it, so no
                // key carries over to the next click; the click lands on the node's centre.
                Action<TreeNode, Keys> click = (node, keys) =>
                {
                    Ui.HoldModifiers(keys);
                    Rectangle b = node.Bounds;
                    Ui.Raise(tree, "OnClick", new MouseEventArgs(MouseButtons.Left, 1, b.X + b.Width / 2, b.Y + b.Height / 2, 0));
                    Ui.HoldModifiers(Keys.None);
                };

                // Ctrl toggles a node in or out of the selection, so clicking node 2 twice leaves
                // only node 0.
                click(nodes[0], Keys.None);
                click(nodes[2], Keys.Control);
                Assert.Equal(new object[] { nodes[0], nodes[2] }, tree.SelectedNodes.Cast<object>());
                click(nodes[2], Keys.Control);
                Assert.Single(tree.SelectedNodes);

                // Shift selects the range from node 0 to node 3, which takes in node 1; four
                // clicks so far raised four SelectionChanged events.
                click(nodes[3], Keys.Shift);
                Assert.Equal(4, tree.SelectedNodes.Count);
                Assert.Equal(4, changes);
                Assert.True(tree.IsSelected(nodes[1]));

                click(nodes[1], Keys.None);
                Assert.Single(tree.SelectedNodes);
                // SelectedNodes hands out an ArrayList; adding to it does not change the tree
                // until the list is assigned back, and the result keeps the order nodes 1, 3.
                System.Collections.ArrayList selection = tree.SelectedNodes;
                selection.Add(nodes[3]);
                tree.SelectedNodes = selection;
                Assert.Equal(new object[] { nodes[1], nodes[3] }, tree.SelectedNodes.Cast<object>());
                Paint(tree).Dispose();
                form.Close();
            }
        }

        [Fact]
        public void ImageListViewSelectsHighlightsAndScrollsItsItems()
        {
            using (Form form = new Form())
            using (UserControlImageListView view = new UserControlImageListView { Size = new Size(120, 70) })
            {
                form.Controls.Add(view);
                form.Show();
                // Six 32 by 32 items don't fit in 120 by 70, which is why the right scroll button
                // is visible below.
                for (int i = 0; i < 6; i++)
                    using (Bitmap image = new Bitmap(32, 32))
                        view.AddListItem(image.GetHbitmap(), Color.Empty, "Item " + i);
                Assert.Equal(6, view.ItemCount);

                UserControlImageListViewItem selected = null;
                view.SelectedChanged += item => selected = item;
                // Clicking item 2 raises SelectedChanged with it, sets SelectedItem to 2 and marks
                // it clicked.
                Ui.Raise(view.Items[2], "OnClick", EventArgs.Empty);
                Assert.Same(view.Items[2], selected);
                Assert.Equal(2, view.SelectedItem);
                Assert.True(view.Items[2].IsClicked);

                Ui.Raise(view.Items[3], "OnMouseEnter", EventArgs.Empty);
                Assert.True(view.Items[3].IsHighlighted);
                Ui.Raise(view.Items[3], "OnMouseLeave", EventArgs.Empty);
                Assert.False(view.Items[3].IsHighlighted);

                ControlButton right = view.Controls.Find("controlButtonRight", true).OfType<ControlButton>().Single();
                Assert.True(right.Visible);
                int left = view.Items[0].Left;
                // While the right button is held, the items move left; the mouse-up ends that.
                Ui.Raise(right, "OnMouseDown", Ui.LeftButton());
                Assert.True(Ui.RunUntil(() => view.Items[0].Left < left));
                Ui.Raise(right, "OnMouseUp", Ui.LeftButton());

                view.ImageListStyle = ImageListStyles.OnlyImage;
                Paint(view).Dispose();
                UserControlImageListViewItem first = view.Items[0];
                // The removed item is disposed, and the selection moves with its item from index 2
                // to index 1.
                view.RemoveListItem(0);
                Assert.True(first.IsDisposed);
                Assert.Equal(1, view.SelectedItem);
                Assert.Same(selected, view.Items[1]);
                // Six minus two removals leaves four; clearing leaves none, and setting
                // SelectedItem on the empty list twice must not throw.
                view.RemoveListItem(2);
                Assert.Equal(4, view.ItemCount);
                view.ClearListView();
                Assert.Equal(0, view.ItemCount);
                view.SelectedItem = 0;
                view.SelectedItem = 0;
                form.Close();
            }
        }
    

        [Fact]
        public void ImageListViewItemsKeepTheirImageSizeShowTheirCaptionAndGoWithNothingSelected()
        {
            using (Form form = new Form())
            using (UserControlImageListView view = new UserControlImageListView { Size = new Size(200, 90), EnableText = true })
            {
                form.Controls.Add(view);
                form.Show();
                for (int i = 0; i < 3; i++)
                    using (Bitmap image = new Bitmap(32, 32))
                        view.AddListItem(image.GetHbitmap(), Color.Empty, "Item " + i);
                UserControlImageListViewItem item = view.Items[0];
                // ImageHashTable is keyed by image handle and keeps the image at its own 32 by 32.
                Assert.Equal(new Size(32, 32), ((Image)view.ImageHashTable[item.ImageHandler]).Size);
                ControlLabel caption = item.Controls.OfType<ControlLabel>().Single();
                // With EnableText the caption is visible below the 32-pixel image and lies within
                // the item.
                Assert.True(caption.Visible && caption.Top >= 32);
                Assert.True(item.ClientRectangle.Contains(caption.Bounds));

                // Adding items selects none, so SelectedItem is -1.
                Assert.Equal(-1, view.SelectedItem);

                // A caption cleared and set again shows; a second resize lays the item out again.
                item.Text = "";
                item.Text = "Item 0";
                Assert.True(caption.Visible);
                item.Width += 10;
                item.Width += 10;
                // After the second resize the caption is centred: Left = (item.Width -
                // caption.Width) / 2, e.g. 10 for an item 60 wide and a caption 40 wide.
                Assert.Equal((item.Width - caption.Width) / 2, caption.Left);

                // A narrower image keeps its size and is centred; one handle shared by two items
                // is shown by both, also after one of them gets another image.
                using (Bitmap image = new Bitmap(20, 20))
                {
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        // The left half, x 0 to 9, is red and the right half blue, so one pixel in
                        // each half shows both where the image sits and which image it is.
                        g.Clear(Color.Blue);
                        g.FillRectangle(System.Drawing.Brushes.Red, 0, 0, 10, 20);
                    }
                    IntPtr shared = image.GetHbitmap();
                    view.AddListItem(shared, Color.Empty, "");
                    view.AddListItem(shared, Color.Empty, "");
                    UserControlImageListViewItem one = view.Items[3], two = view.Items[4];
                    // The two items added with one handle share one table entry, still 20 by 20.
                    Assert.Equal(new Size(20, 20), ((Image)view.ImageHashTable[shared]).Size);
                    // The 20-pixel image is centred horizontally, (two.Width - 20) / 2, and starts
                    // at the top margin; x + 2 samples the red half and x + 17 the blue half, both
                    // at row 10.
                    int left = (two.Width - 20) / 2, top = two.Margin.Top;
                    using (Bitmap painted = Paint(two))
                    {
                        Assert.Equal(Color.Red.ToArgb(), painted.GetPixel(left + 2, top + 10).ToArgb());
                        Assert.Equal(Color.Blue.ToArgb(), painted.GetPixel(left + 17, top + 10).ToArgb());
                    }
                    // Item one gets the handle of item 1; two must still show the shared image.
                    one.ImageHandler = view.Items[1].ImageHandler;
                    // Red becomes transparent; the image stays where it was.
                    two.Transparence = Color.Red;
                    using (Bitmap painted = Paint(two))
                    {
                        Assert.NotEqual(Color.Red.ToArgb(), painted.GetPixel(left + 2, top + 10).ToArgb());
                        Assert.Equal(Color.Blue.ToArgb(), painted.GetPixel(left + 17, top + 10).ToArgb());
                    }
                }
                // Removal and clearing also run with two items sharing one handle.
                view.RemoveListItem(0);
                view.ClearListView();
                form.Close();
            }
        }
    

        private static void Click(Form form, ToolStripItem item)
        {
            // A split button is clicked on its button part, left of its arrow.
            int x = item is ToolStripSplitButton ? item.Bounds.Width / 4 : item.Bounds.Width / 2;
            // The point is built from item.Bounds, in the coordinates of the strip or drop-down
            // that holds the item.
            Ui.ClickAt(form, item.GetCurrentParent(), new Point(item.Bounds.X + x, item.Bounds.Y + item.Bounds.Height / 2));
        }

        [Fact]
        public void ToolStripMadeFromDataCallsTheClickedOfEachItem()
        {
            using (Form form = new Form { Size = new Size(600, 200) })
            using (ControlToolStrip strip = new ControlToolStrip())
            {
                var clicked = new List<int>();
                // Each item given this handler adds its Command, so the list shows which items
                // fired and in what order.
                Action<ControlToolStripItemData> say = data => clicked.Add(data.Command);
                var dropDown = new ControlToolStripButtonDropdownData(5, null, "More", "", 50);
                // GroupId 50 matches the drop-down's fourth argument, so Copy becomes its child
                // instead of a strip item; In and Out, group 60, likewise go under the split
                // button, whose default child is 62.
                var copy = new ControlToolStripButtonData(51, null, "Copy", "", say, null) { GroupId = 50 };
                var split = new ControlToolStripButtonSplitData(6, null, "Zoom", "", 60) { DefaultChildId = 62 };
                var combo = new ControlToolStripComboBoxData(8, "Scale") { Clicked = say };
                combo.Items.AddRange(new[] { "1:50", "1:100", "1:200" });
                foreach (var data in new ControlToolStripItemData[] { new ControlToolStripButtonData(1, null, "Open", "Opens", say, null),
                    new ControlToolStripSeparatorData(2), dropDown, copy, split, new ControlToolStripButtonData(61, null, "In", "", say, null) { GroupId = 60 },
                    new ControlToolStripButtonData(62, null, "Out", "", say, null) { GroupId = 60 }, combo })
                    strip.AddItem(data);
                form.Controls.Add(strip);
                form.Show();
                // Top level keeps Open, the separator, More, Zoom and Scale: five items.
                Assert.Equal(5, strip.Items.Count);
                Assert.Same(copy.Item, ((ToolStripDropDownItem)dropDown.Item).DropDownItems[0]);
                Assert.Equal("Opens", strip.Items[0].ToolTipText);

                Click(form, strip.Items[0]);
                // The drop-down is clicked first so it opens and Copy has a place to be clicked;
                // More itself has no handler and adds nothing.
                Click(form, dropDown.Item);
                Click(form, copy.Item);
                Click(form, split.Item);
                ((ToolStripComboBox)combo.Item).SelectedIndex = 2;
                // Open gives 1, Copy 51, the split button's button part runs its default child 62,
                // and selecting a combo entry gives 8.
                Assert.Equal(new[] { 1, 51, 62, 8 }, clicked);
                Assert.Equal("1:200", combo.SelectedItem);
                form.Close();
            }
        }

        [Fact]
        public void ToolStripTogglesOfAGroupSwapAndCanExecuteIsAskedWhenIdle()
        {
            using (Form form = new Form { Size = new Size(400, 200) })
            using (ControlToolStrip strip = new ControlToolStrip())
            {
                bool can = false;
                // The second delegate decides Enabled from can, which starts false, so Open begins
                // disabled.
                var open = new ControlToolStripButtonData(1, null, "Open", "", null, data => can);
                var left = new ControlToolStripButtonToggleData(3, null, "Left", "", 7, true);
                var right = new ControlToolStripButtonToggleData(4, null, "Right", "", 7, false);
                var grid = new ControlToolStripButtonToggleData(5, null, "Grid", "", 8, false);
                foreach (var data in new ControlToolStripItemData[] { open, left, right, grid })
                    strip.AddItem(data);
                form.Controls.Add(strip);
                form.Show();
                Assert.False(open.Item.Enabled);
                Assert.True(((ToolStripButton)left.Item).Checked);

                // Left and Right share group 7: checking Right clears Left in both the data and
                // the button, and clicking the checked Right again leaves it checked.
                Click(form, right.Item);
                Assert.True(right.Checked && ((ToolStripButton)right.Item).Checked);
                Assert.False(left.Checked || ((ToolStripButton)left.Item).Checked);
                Click(form, right.Item);
                Assert.True(right.Checked);
                // Grid is alone in group 8 and switches on and off with each click.
                Click(form, grid.Item);
                Assert.True(grid.Checked);
                Click(form, grid.Item);
                Assert.False(grid.Checked);

                // Once can is true, Open becomes enabled without any click.
                can = true;
                Assert.True(Ui.RunUntil(() => open.Item.Enabled));
                form.Close();
            }
        }
    }
}
