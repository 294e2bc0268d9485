/*
 * Checks how UserControlBase routes callbacks to its owning form, raises idle notifications
 * through a running message loop, shows and removes a drag preview form, and counts live
 * instances. Each test runs on the test thread and uses the Ui helpers to pump that thread's
 * message loop.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CutilDotNet.Util;
using utilUIDotNet.Forms;
using utilUIDotNet.UserControls;
using Xunit;

namespace utilUIDotNet.Tests
{
    public class UserControlBaseTests
    {
        /// <summary>
        /// Counts OnIdle calls, so a test can see that idle notifications arrive and that they stop
        /// later.
        /// </summary>
        private class IdleCounter : UserControlBase
        {
            public int Idles;
            protected override void OnIdle() => Idles++;
        }

        [Fact]
        public void CallbackGoesToTheOwningFormElseToTheCallbackObject()
        {
            using (FormBase form = new FormBase())
            using (UserControlBase control = new UserControlBase())
            {
                var args = new DotNetCallbackArgs();
                // With no owning form and no handler, Callback reports the args as unhandled.
                Assert.False(control.Callback(args));

                object seenSender = null;
                // The handler sets Handled, which is what makes Callback return true, and it keeps
                // the sender so the test can check that the control, not the form, is passed on.
                form.CallbackEvent += (sender, a) => { seenSender = sender; a.Handled = true; };
                form.Controls.Add(control);
                Assert.True(control.Callback(args));
                Assert.Same(control, seenSender);
            }
        }

        [Fact]
        public void OnIdleRunsWhenTheApplicationIsIdle()
        {
            using (IdleCounter control = new IdleCounter())
            {
                // RunUntil runs a real message loop, so the application goes idle; this waits up
                // to the default 3 seconds for the first call.
                Assert.True(Ui.RunUntil(() => control.Idles > 0));
                // Disposing inside the using block must stop the notifications: over the next 200
                // ms of message loop the count stays the same.
                control.Dispose();
                int idles = control.Idles;
                Ui.RunUntil(() => false, 200);
                Assert.Equal(idles, control.Idles);
            }
        }

        [Fact]
        public void DragPreviewShowsFromCreateUntilStopDragDrop()
        {
            using (UserControlBase control = new UserControlBase())
            using (Bitmap image = new Bitmap(16, 16))
            {
                // The preview is itself a form, so creating it raises the open-form count by one.
                int before = Application.OpenForms.Count;
                control.CreateDragDropPreviewImage(image, 3, DragDropEffects.Move);
                Assert.True(control.IsDragDropping);
                Assert.Equal(before + 1, Application.OpenForms.Count);
                control.UpdateDragDropPreviewImage(DragDropEffects.None);
                control.StopDragDrop();
                Assert.False(control.IsDragDropping);
                // The preview may still be listed after StopDragDrop, so only forms that are not
                // disposed are counted.
                Assert.Equal(before, Application.OpenForms.Cast<Form>().Count(f => !f.IsDisposed));
            }
        }

        [Fact]
        public void ControlCountFollowsLiveInstances()
        {
            // ControlCount is shared by every instance, so it is compared with its value before
            // the test.
            int before = UserControlBase.ControlCount;
            UserControlBase control = new UserControlBase();
            Assert.Equal(before + 1, UserControlBase.ControlCount);
            control.Dispose();
            Assert.Equal(before, UserControlBase.ControlCount);
        }
    }
}
