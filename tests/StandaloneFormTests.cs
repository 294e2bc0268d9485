/*
 * Tests the library's standalone forms through their public members and their child controls,
 * which are looked up by name. The tool tip tests all use the one FormToolTip.ToolTip instance, so
 * each test sets the delays and content it depends on. Timed behaviour, such as tool tip delays
 * and the logging form's deferred text output, is awaited with Ui.RunUntil instead of fixed
 * sleeps. The message box raised by the copy button is answered in advance with
 * Ui.AnswerMessageBox. The progress and splash tests check fraction arithmetic and clamping
 * directly on the bar controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CutilDotNet.Util;
using Framework.Controls;
using utilUIDotNet.Controls;
using utilUIDotNet.Forms;
using utilUIDotNet.UserControls;
using Xunit;

namespace utilUIDotNet.Tests
{
    public class StandaloneFormTests
    {
        /// <summary>
        /// Searches all nested children; Single throws when the name matches no control or more
        /// than one, and the cast throws when the match is not a T.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// A 100 by 100 rectangle centred on the current cursor, so the tool tip's area always
        /// contains the mouse.
        /// </summary>
        private static Rectangle AroundMouse => new Rectangle(Control.MousePosition.X - 50, Control.MousePosition.Y - 50, 100, 100);

        [Fact]
        public void ToolTipSizesToItsContentInEachForm()
        {
            FormToolTip tip = FormToolTip.ToolTip;
            tip.SetToolTip(AroundMouse, Control.MousePosition, "short", true);
            // The plain one-line size is the baseline for the later width and height comparisons.
            Size textOnly = tip.Size;
            tip.SetToolTip(AroundMouse, Control.MousePosition, "a much longer tool tip text than before", true);
            Assert.True(tip.Width > textOnly.Width);

            tip.SetToolTip(AroundMouse, Control.MousePosition, "Title", "short", IntPtr.Zero, null, true);
            Assert.True(tip.Height > textOnly.Height);

            using (Bitmap image = new Bitmap(40, 60))
            {
                // With a 40 by 60 bitmap and no title, the tip must be at least as tall as the
                // image and wider than it, leaving room for the text beside it.
                tip.SetToolTip(AroundMouse, Control.MousePosition, "", "short", image.GetHbitmap(), null, true);
                Assert.True(tip.Height >= 60 && tip.Width > 40);
            }

            var rows = new List<FormToolTip.ToolTipContext>
            {
                new FormToolTip.ToolTipContext("Width", "10 m", (Image)null),
                new FormToolTip.ToolTipContext("Height", "3 m", (Image)null),
            };
            // Two context rows with no title or text must still be counted and make the tip taller
            // than the single-line baseline.
            tip.SetToolTip(AroundMouse, Control.MousePosition, "", "", IntPtr.Zero, rows, true);
            Assert.Equal(2, tip.ToolTipContextCount);
            Assert.True(tip.Height > textOnly.Height);
        }

        [Fact]
        public void ToolTipShowsAfterTheInitialDelayAndPopsAfterTheAutoPopDelay()
        {
            FormToolTip tip = FormToolTip.ToolTip;
            Form owner = Form.ActiveForm;
            tip.InitialDelay = 100;
            tip.AutoPopDelay = 300;
            tip.ReshowDelay = 5000;
            // The long reshow delay and the destroyed reshow timer leave InitialDelay and
            // AutoPopDelay as the only timers this test expects to drive visibility.
            tip.DestroyTimerReShow();
            tip.SetToolTip(AroundMouse, Control.MousePosition, "shown by its timer", true);
            // SetToolTip alone does not show the tip; it only appears after the 100 ms initial
            // delay.
            Assert.False(tip.IsVisible);
            Assert.True(Ui.RunUntil(() => tip.IsVisible));
            Assert.True(tip.Visible);
            // Showing the tip must not take activation away from the form that was active before.
            Assert.Same(owner, Form.ActiveForm);
            // After the 300 ms auto-pop delay the tip hides itself.
            Assert.True(Ui.RunUntil(() => !tip.IsVisible));
            Assert.False(tip.Visible);

            tip.Show();
            Assert.True(tip.IsVisible);
            tip.Hide();
            Assert.False(tip.IsVisible);
        }

        [Fact]
        public void ToolTipDoesNotShowWhenTheMouseIsOutsideItsBounds()
        {
            FormToolTip tip = FormToolTip.ToolTip;
            tip.Hide();
            // The area lies far off-screen, so the cursor is outside it and Show must leave the
            // tip hidden.
            tip.SetToolTip(new Rectangle(-500, -500, 10, 10), Control.MousePosition, "elsewhere", true);
            tip.Show();
            Assert.False(tip.IsVisible);
        }

        [Fact]
        public void SelectionRectangleStaysInsideItsParentBounds()
        {
            using (FormSelectionRectangle rect = new FormSelectionRectangle())
            {
                rect.Location = new Point(5, 5);
                rect.Size = new Size(500, 500);
                // Without ParentBounds no clamping is applied.
                Assert.Equal(new Point(5, 5), rect.Location);
                Assert.Equal(new Size(500, 500), rect.Size);

                rect.ParentBounds = new Rectangle(10, 20, 100, 100);
                rect.Location = new Point(0, 0);
                // With bounds at (10, 20), the requested origin (0, 0) is moved to the bounds'
                // top-left corner.
                Assert.Equal(new Point(10, 20), rect.Location);
                rect.Size = new Size(500, 500);
                // A 500 by 500 request is cut to the 100 by 100 bounds.
                Assert.Equal(new Size(100, 100), rect.Size);
                Assert.True(rect.Opacity < 1);
            }
        }

        [Fact]
        public void LoggingShowsTextsOnIdleAndCopiesDeletesAndCloses()
        {
            using (FormLogging logging = new FormLogging())
            {
                logging.Show();
                RichTextBox text = Find<RichTextBox>(logging, "richTextBoxError");
                logging.AddErrorText("first error");
                logging.AddErrorText(new List<string> { "second", "third" });
                // Added text is not written at once; it appears only later, once the form gets to
                // it.
                Assert.Equal("", text.Text);
                Assert.True(Ui.RunUntil(() => text.Text.Length > 0));
                // The rich text box holds each entry followed by a plain \n.
                Assert.Equal("first error\nsecond\nthird\n", text.Text);

                var answer = Ui.AnswerMessageBox(DialogResult.OK);
                Find<Button>(logging, "buttonCopyError").PerformClick();
                Assert.True(answer.Shown);
                // The copied text uses \r\n line endings instead.
                Assert.Equal("first error\r\nsecond\r\nthird\r\n", Clipboard.GetText());

                Find<Button>(logging, "buttonDelete").PerformClick();
                Assert.Equal("", text.Text);

                Find<CheckBox>(logging, "checkBoxStopOnError").Checked = true;
                Assert.True(AppLogging.StopOnError);
                Find<CheckBox>(logging, "checkBoxStopOnError").Checked = false;
                Assert.False(AppLogging.StopOnError);

                Find<ComboBox>(logging, "comboBoxHideIntervall").SelectedIndex = 2;
                Find<Button>(logging, "buttonClose").PerformClick();
                Assert.False(logging.Visible);
                // Index 2 makes closing postpone the next automatic display by about six hours, so
                // ShowLoggingTime must be 5.9 to 6.0 hours ahead.
                Assert.InRange((DebugUtil.ShowLoggingTime - DateTime.Now).TotalHours, 5.9, 6.0);
            }
        }

        [Fact]
        public void ProgressMovesItsBarAsAFraction()
        {
            using (FormProgress progress = new FormProgress())
            {
                UserControlProgressBar bar = Find<UserControlProgressBar>(progress, "userControlProgressBar1");
                progress.MaxValue = 120;
                progress.PerformStep(30);
                // 30 of 120 gives 0.25.
                Assert.Equal(0.25, bar.Progress, 3);
                progress.PerformStep(100);
                // A step of 100 would reach 130, past the maximum of 120, so it is rejected and
                // the value stays 30.
                Assert.Equal(30, progress.CurrentValue);
                progress.CurrentValue = 60;
                progress.PerformStep(30);
                // 60 + 30 = 90, and 90 / 120 gives 0.75.
                Assert.Equal(0.75, bar.Progress, 3);

                progress.Title = "Working";
                progress.Message = "step two";
                Assert.Equal("Working", progress.Text);
                Assert.Equal("step two", Find<Label>(progress, "labelMessage").Text);
            }
        }

        [Fact]
        public void SplashPicksItsLayoutByBranchAndClampsProgress()
        {
            using (FormSplash splash = new FormSplash())
            {
                ControlProgressBar bar = Find<ControlProgressBar>(splash, "controlProgressBar1");
                ControlLabel copyright = Find<ControlLabel>(splash, "controlLabelCopyright");
                splash.SetBackground("geo", "de");
                Size first = splash.Size;
                Assert.Equal(utilUI.DpiScale.ScaledValue(200), bar.Left);
                Assert.Equal(utilUI.Colors.evnedexLightGray, copyright.ForeColor);
                Assert.True(splash.Width > 0 && splash.Height > 0);

                // An unrecognised branch keeps the form size, falls back to a left of 240 with
                // dark gray, and writes "invalid background" to the log file.
                splash.SetBackground("unknown", "en");
                Assert.Equal(first, splash.Size);
                Assert.Equal(utilUI.DpiScale.ScaledValue(240), bar.Left);
                Assert.Equal(utilUI.Colors.evnedexDarkGray, copyright.ForeColor);
                Assert.Contains("invalid background", File.ReadAllText(AppLogging.LogFile));

                splash.SetBackground("ME", "de");
                Assert.Equal(utilUI.Colors.evnedexLightGray, copyright.ForeColor);

                splash.Progress = 99.9;
                // Fractions are truncated rather than rounded (99.9 gives 99), and values are
                // clamped to 0..100.
                Assert.Equal(99, bar.Position);
                splash.Progress = -5;
                Assert.Equal(0, bar.Position);
                splash.Progress = 250;
                Assert.Equal(100, bar.Position);
                splash.Message = "Loading";
                Assert.Equal("Loading", bar.Text);
            }
        }
    }
}
