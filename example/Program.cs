using System;
using System.Drawing;
using System.Windows.Forms;
using utilUIDotNet.Controls;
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
            FormBase form = new FormBase { Name = "ExampleForm", Text = "utilUIDotNet example", FormState = ConfigState.All, HideOnClose = false };
            form.CallbackEvent += (sender, e) => Console.WriteLine("callback from " + sender.GetType().Name);

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.Add(new ControlLabel { Text = "A FormBase with the library's controls", AutoSize = true });
            var name = new UserControlLabeledTextBox { Label = "Name", Width = 300 };
            name.Bind(new FieldString("a field's text"));
            panel.Controls.Add(name);
            form.Controls.Add(panel);

            // "--close-after N": closes after N seconds (saving the window's bounds), for a run without a person.
            if (args.Length == 2 && args[0] == "--close-after")
            {
                var timer = new Timer { Interval = int.Parse(args[1]) * 1000 };
                timer.Tick += (sender, e) => form.Close();
                timer.Start();
            }
            form.Shown += (sender, e) => Console.WriteLine("shown at " + form.DesktopBounds);
            Application.Run(form);
        }
    }
}
