using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace utilUIDotNet.Tests
{
    /// <summary>Runs the message loop of the test's thread.</summary>
    internal static class Ui
    {
        public static void Pump(int times = 5)
        {
            for (int i = 0; i < times; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Runs a message loop, as a program does, until the condition holds or the time is up.</summary>
        public static bool RunUntil(Func<bool> condition, int milliseconds = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            using (var context = new ApplicationContext())
            using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                timer.Tick += (sender, e) =>
                {
                    if (condition() || DateTime.Now > end)
                        context.ExitThread();
                };
                timer.Start();
                Application.Run(context);
            }
            return condition();
        }

        /// <summary>Answers the next message box that opens on this thread; returns what it saw.</summary>
        public static MessageBoxAnswer AnswerMessageBox(DialogResult answer)
        {
            var seen = new MessageBoxAnswer();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name != "MessageBoxForm")
                        continue;
                    timer.Dispose();
                    seen.Shown = true;
                    form.DialogResult = answer;
                    return;
                }
            };
            timer.Start();
            return seen;
        }

        /// <summary>Calls a control's protected event method, as its window's messages would.</summary>
        public static void Raise(object target, string method, EventArgs args)
        {
            MethodInfo found = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == method && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(args));
            found.Invoke(target, new object[] { args });
        }

        /// <summary>Presses keys on the display as a person would (xdotool names: "Return", "shift+Down"),
        /// into the form's focused control, and runs the message loop of a program while they arrive.</summary>
        public static void PressKeys(Form form, params string[] keys) => XdoTool(form, "key --delay 20 " + string.Join(" ", keys));

        /// <summary>Turns the mouse wheel on the display where the mouse pointer is (a negative count turns it up).</summary>
        public static void TurnWheel(Form form, int notches) => XdoTool(form, "click --repeat " + Math.Abs(notches) + " " + (notches > 0 ? 5 : 4));

        /// <summary>Clicks the left mouse button on the display at a point of the control.</summary>
        public static void ClickAt(Form form, Control control, System.Drawing.Point point)
        {
            point = control.PointToScreen(point);
            XdoTool(form, "mousemove " + point.X + " " + point.Y + " click 1");
        }

        private static void XdoTool(Form form, string command)
        {
            Pump();
            using (var xdotool = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", "windowfocus --sync " + form.Handle + " " + command) { UseShellExecute = false }))
                xdotool.WaitForExit();
            RunUntil(() => false, 300);
        }

        public static MouseEventArgs LeftButton(int x = 1, int y = 1) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);

        /// <summary>Holds the modifier keys down for Control.ModifierKeys (Mono's X11 keyboard state).</summary>
        public static void HoldModifiers(Keys keys)
        {
            Assembly forms = typeof(Form).Assembly;
            object driver = forms.GetType("System.Windows.Forms.XplatUI").GetField("driver", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            object keyboard = driver.GetType().GetField("Keyboard", BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).GetValue(driver);
            byte[] state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            state[0x10] = (byte)((keys & Keys.Shift) != 0 ? 0x80 : 0);
            state[0x11] = (byte)((keys & Keys.Control) != 0 ? 0x80 : 0);
        }

        public class MessageBoxAnswer
        {
            public bool Shown;
        }
    }
}
