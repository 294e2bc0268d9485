using System;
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

        /// <summary>Pumps until the condition holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Pump(1);
            }
            return true;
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

        public class MessageBoxAnswer
        {
            public bool Shown;
        }
    }
}
