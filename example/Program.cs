/*
 * Builds a window from the library's parts and runs it: a FormBase filled by a panel with a label,
 * a labelled text box bound to a text field and a small tree, plus a tool strip docked on top.
 * Given the arguments --close-after and a number of seconds, a timer closes the form by itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using utilUIDotNet.Controls;
using utilUIDotNet.Controls.Basic;
using utilUIDotNet.Forms;
using utilUIDotNet.UserControls;

namespace Example
{
    /// <summary>A host program's window: a FormBase that remembers its bounds, with the library's controls.</summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // The Name also serves as the settings category, since UtConfig files a form's
            // settings under its Name.
            FormBase form = new FormBase { Name = "ExampleForm", Text = "utilUIDotNet example", FormState = ConfigState.All, HideOnClose = false };
            form.CallbackEvent += (sender, e) => Console.WriteLine("callback from " + sender.GetType().Name);

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            panel.Controls.Add(new ControlLabel { Text = "A FormBase with the library's controls", AutoSize = true });
            var name = new UserControlLabeledTextBox { Label = "Name", Width = 300 };
            name.Bind(new FieldString("a field's text"));
            panel.Controls.Add(name);
            panel.Controls.Add(Tree());
            form.Controls.Add(panel);
            var strip = new ControlToolStrip { Dock = DockStyle.Top };
            strip.AddItem(new ControlToolStripButtonData(1, null, "Hello", "Says hello", data => Console.WriteLine("clicked Hello"), null));
            // The strip is added after the Fill panel, so WinForms docks it first and the panel
            // fills the space below it; added first, it would lie under the panel.
            form.Controls.Add(strip);

            // "--close-after N": closes after N seconds (saving the window's bounds), for a run without a person.
            if (args.Length == 2 && args[0] == "--close-after")
            {
                // Converts seconds to milliseconds, so "5" gives 5000. int.Parse throws on text
                // that is not a whole number, before the form appears. This is the Forms timer, so
                // Tick runs on the UI thread, where Close may be called.
                var timer = new Timer { Interval = int.Parse(args[1]) * 1000 };
                timer.Tick += (sender, e) => form.Close();
                timer.Start();
            }
            form.Shown += (sender, e) => Console.WriteLine("shown at " + form.DesktopBounds);
            Application.Run(form);
        }

        /// <summary>A tree of a few nested items; the host applies the expansions and selections it asks for.</summary>
        private static UserControlElementTreeDefault Tree()
        {
            var tree = new UserControlElementTreeDefault { Size = new Size(300, 150), MultiSelect = true };
            tree.ExtendStateClosedArrowImageIndex = tree.ImageList.AddResource("arrow_close", 16, 16, utilUI.Colors.TransparencyImage);
            tree.ExtendStateOpenArrowImageIndex = tree.ImageList.AddResource("arrow_open", 16, 16, utilUI.Colors.TransparencyImage);
            // The tree only reports the request; this handler applies it. Wrapping the change in
            // BeginUpdate and EndUpdate lets the tree redraw once.
            tree.UpdateExpanded += (item, expanded) => { tree.BeginUpdate(); ((UserControlElementTreeItemData)item).Expanded = expanded; tree.EndUpdate(); };
            tree.UpdateSelected += (item, selected) => { tree.BeginUpdate(); item.Selected = selected; tree.EndUpdate(); };
            // The closure raises this counter on each call, so the items get handles 1 to 5 in
            // creation order (Project 1 to Library 5). Unique handles keep them apart in the
            // DataHandle lookup of UserControlElementAllItemList.
            uint handle = 1;
            Func<string, UserControlElementTreeDefaultItemData> item = text =>
            {
                var data = new UserControlElementTreeDefaultItemData { DataHandle = handle++ };
                data.GetTextItem(0).Text = text;
                return data;
            };
            tree.BeginUpdate();
            var project = item("Project");
            tree.Items.Add(project);
            project.Items.Add(item("Ground floor"));
            project.Items.Add(item("First floor"));
            // Items[1] is "First floor", so Kitchen nests under it.
            project.Items[1].Items.Add(item("Kitchen"));
            tree.Items.Add(item("Library"));
            tree.EndUpdate();
            return tree;
        }
    }
}
