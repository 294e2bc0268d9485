/*
 * Checks FormBase and the forms built on it: bounds saved and restored under the form's Name, a
 * saved size larger than the screen, hide-on-close, the callback event, opacity, clipping to
 * BorderRect, embedding in a host window and centring. Settings are written through
 * Config.UtConfig under a form name before a form with that name is shown, or written by one form
 * and read by a second with the same name. One test starts the example program as a separate
 * process and reads the bounds it prints.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CutilDotNet.Util;
using utilUIDotNet.Forms;
using Xunit;

namespace utilUIDotNet.Tests
{
    public class FormTests
    {
        private static FormBase NewForm(string name)
        {
            // Name is the key of the stored settings and ConfigState.All saves and restores all of
            // them; HideOnClose false makes Close really close the form, unlike the default
            // checked in HideOnCloseHidesInsteadOfClosing.
            return new FormBase { Name = name, FormState = ConfigState.All, HideOnClose = false };
        }

        [Fact]
        public void FormStateSavesAndRestoresBounds()
        {
            // A unique name keeps bounds saved by earlier runs from taking part.
            string name = "FormStateTest" + Guid.NewGuid().ToString("N");
            using (FormBase form = NewForm(name))
            {
                form.Show();
                Ui.Pump();
                form.Size = new Size(321, 234);
                form.DesktopLocation = new Point(40, 50);
                Ui.Pump();
                // ScreenLocation reads back the DesktopLocation that was just set.
                Assert.Equal(new Point(40, 50), form.ScreenLocation);
                form.Close();
            }
            // A second form with the same name must come up with the size and location the first
            // one had when it closed.
            using (FormBase again = NewForm(name))
            {
                again.Show();
                Ui.Pump();
                Assert.Equal(new Size(321, 234), again.Size);
                Assert.Equal(new Point(40, 50), again.DesktopLocation);
                again.Close();
            }
        }

        [Fact]
        public void AProgramStartedAgainComesBackWhereItsFormWasSaved()
        {
            // The values are written under the name ExampleForm, and the using block ends before
            // the process is started, so the program finds them.
            using (var config = new Config.UtConfig("ExampleForm"))
            {
                config.ChgSize("size", new Size(333, 222));
                config.ChgPoint("pos", new Point(20, 30));
                config.ChgInt("windowState", 0);
            }
            // Four directories up from the test output folder, then into the example project's
            // Debug net48 output.
            string example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..", "example", "bin", "Debug", "net48", "Example.exe"));
            // The program is run under mono with --close-after 1, and its standard output is
            // redirected to be read here.
            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + example + "\" --close-after 1")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                // Reading all output before waiting for exit keeps the child from blocking on a
                // full pipe while this side waits.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
                // The expected text is Rectangle.ToString: X and Y from the saved pos, Width and
                // Height from the saved size.
                Assert.Contains("shown at {X=20,Y=30,Width=333,Height=222}", output);
            }
        }

        [Fact]
        public void FormTooLargeForWorkingAreaIsShrunkAndCentred()
        {
            string name = "FormTooLarge" + Guid.NewGuid().ToString("N");
            // The working area of the screen that contains the point (0, 0).
            Rectangle area = Screen.GetWorkingArea(Point.Empty);
            using (var config = new Config.UtConfig(name))
            {
                // The saved size is 500 pixels larger than the area in each direction, and the
                // saved position is the area's top-left corner.
                config.ChgSize("size", new Size(area.Width + 500, area.Height + 500));
                config.ChgPoint("pos", new Point(area.Left, area.Top));
            }
            using (FormBase form = NewForm(name))
            {
                form.Show();
                Ui.Pump();
                Assert.True(form.Width <= area.Width && form.Height <= area.Height);
                // Horizontal centring: X = area.Left + (area.Width - form.Width) / 2, so a form
                // shrunk to the area's full width sits at area.Left.
                Assert.Equal(area.Left + (area.Width - form.Width) / 2, form.DesktopLocation.X);
                form.Close();
            }
        }

        [Fact]
        public void HideOnCloseHidesInsteadOfClosing()
        {
            // HideOnClose is left at its default here, unlike NewForm.
            using (FormBase form = new FormBase())
            {
                form.Show();
                Ui.Pump();
                form.Close();
                Ui.Pump();
                Assert.False(form.Visible);
                Assert.False(form.IsDisposed);

                // The application's exit is not cancelled.
                var exit = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
                // Cancel starts false and must still be false after the form's closing handler has
                // run.
                Ui.Raise(form, "OnFormClosing", exit);
                Assert.False(exit.Cancel);
            }
        }

        [Fact]
        public void CallbackReachesSubscriberAndSwallowsItsException()
        {
            using (FormBase form = new FormBase())
            {
                object seenSender = null;
                form.CallbackEvent += (sender, args) => { seenSender = sender; args.Handled = true; };
                // The sender passes through unchanged, and Callback returns true because the
                // subscriber set Handled.
                Assert.True(form.Callback("me", new DotNetCallbackArgs()));
                Assert.Equal("me", seenSender);

                // Assigning with = replaces the earlier subscriber, so only the throwing one runs;
                // Callback then returns false and the exception's message ends up in the log file.
                form.CallbackEvent = (sender, args) => throw new InvalidOperationException("subscriber failed");
                Assert.False(form.Callback(new DotNetCallbackArgs()));
                Assert.Contains("subscriber failed", File.ReadAllText(AppLogging.LogFile));
            }
        }

        [Fact]
        public void OpacityBelowOneMakesTheFormTranslucent()
        {
            using (FormBase form = new FormBase())
            {
                form.Show();
                form.Opacity = 0.5;
                // A range instead of equality, so a value rounded when stored still passes.
                Assert.True(form.Opacity < 0.51 && form.Opacity > 0.49);
                form.Opacity = 1;
                // Setting 1 still reads back below one.
                Assert.True(form.Opacity < 1);
                form.Hide();
            }
        }

        [Fact]
        public void BorderRectClipsTheWindowAndHidesItWhenOutside()
        {
            using (FormBase form = new FormBase { FormBorderStyle = FormBorderStyle.None })
            {
                form.Show();
                // With BorderRect 200 wide, a window at x 150 and 100 wide has only 150..200
                // inside, so its region is 50 by 100 starting at the window's own (0, 0).
                form.BorderRect = new Rectangle(0, 0, 200, 200);
                form.UpdateWindowRect(150, 50, 100, 100);
                Assert.NotNull(form.Region);
                using (Graphics g = form.CreateGraphics())
                    Assert.Equal(new RectangleF(0, 0, 50, 100), form.Region.GetBounds(g));

                // At x 300 the window is entirely right of the 200-wide border and is hidden;
                // moving it back inside shows it again, also when it comes back at a different x.
                form.UpdateWindowRect(300, 50, 100, 100);
                Assert.False(form.Visible);
                form.UpdateWindowRect(150, 50, 100, 100);
                Assert.True(form.Visible);
                form.UpdateWindowRect(300, 50, 100, 100);
                form.UpdateWindowRect(50, 50, 100, 100);
                Assert.True(form.Visible);
            }
        }

        [Fact]
        public void SetParentAndFormChildEmbedTheForm()
        {
            using (Form host = new Form())
            using (FormBase form = new FormBase())
            {
                host.Show();
                // Parenting by native handle sets both Parent and ParentHandle to the host.
                form.SetParent(host.Handle);
                Assert.Same(host, form.Parent);
                Assert.Equal(host.Handle, form.ParentHandle);

                using (FormChild child = new FormChild(host.Handle))
                    Assert.Same(host, child.Parent);
                host.Close();
            }
        }

        [Fact]
        public void FormChildKeepsItsOwnSettingsApartFromFormDialog()
        {
            // Different saved sizes for FormDialog and FormChild: 301 by 201 would mean the child
            // read the dialog's settings.
            using (var config = new Config.UtConfig("FormDialog"))
                config.ChgSize("size", new Size(301, 201));
            using (var config = new Config.UtConfig("FormChild"))
                config.ChgSize("size", new Size(302, 202));
            // FormState Size restores only the size.
            using (FormChild child = new FormChild { FormState = ConfigState.Size })
            {
                child.Show();
                Ui.Pump();
                Assert.Equal(new Size(302, 202), child.Size);
                child.Close();
            }
        }

        [Fact]
        public void FormDialogShowCenteredCentresOnTheWorkingArea()
        {
            using (FormDialog dialog = new FormDialog { ShowCentered = true, Size = new Size(300, 200) })
            {
                dialog.Show();
                Ui.Pump();
                // The expected position is centred on the working area of the screen under the
                // mouse: area.Left + (area.Width - 300) / 2, and the same for Top.
                Rectangle area = Screen.GetWorkingArea(Control.MousePosition);
                Assert.Equal(area.Left + (area.Width - 300) / 2, dialog.Left);
                Assert.Equal(area.Top + (area.Height - 200) / 2, dialog.Top);
                dialog.Close();
            }
        }

        [Fact]
        public void FormDockingContainerIsBorderlessAndHidesOnClose()
        {
            using (FormDockingContainer container = new FormDockingContainer())
            {
                container.Show();
                container.Close();
                // A docking container has no border, and Close only hides it; it stays undisposed.
                Assert.Equal(FormBorderStyle.None, container.FormBorderStyle);
                Assert.False(container.Visible);
                Assert.False(container.IsDisposed);
            }
        }
    }
}
