/*
 * Create replaces any earlier preview with a borderless, topmost, 70% opaque window placed 16
 * pixels right of and below the pointer. GiveFeedback, attached to a drag source's GiveFeedback
 * event, moves the window with the pointer and repaints it when the effect changes. Delete closes
 * it. Paint draws from the stored image, count and effect.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace utilUIDotNet.Util
{
    /// <summary>
    /// The drag image: a translucent window beside the mouse pointer that shows the dragged item's
    /// image, the number of dragged items and, dimmed, when the drop is not allowed.
    /// </summary>
    public class WinFormDragDropPreview
    {
        private Form window;
        private Image image;
        private int count;
        private DragDropEffects effects;

        public void Create(Image imageItem, int countDragDropItems, DragDropEffects dragDropEffects)
        {
            // Removing the old window first means a repeated Create leaves no stray preview
            // behind.
            Delete();
            image = imageItem;
            count = countDragDropItems;
            effects = dragDropEffects;
            Size size = image != null ? image.Size : new Size(16, 16);
            // The 24 extra pixels leave room for the count: a 32x32 image gives a 56x32 window.
            // The height is at least 16.
            window = new PreviewForm
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                TopMost = true,
                Opacity = 0.7,
                Size = new Size(size.Width + 24, Math.Max(size.Height, 16)),
            };
            window.Paint += Paint;
            // Positioned before Show, so the window first appears at the pointer.
            MoveToCursor();
            window.Show();
        }

        public void Update(DragDropEffects dragDropEffects)
        {
            effects = dragDropEffects;
            window?.Invalidate();
        }

        public void Delete()
        {
            window?.Dispose();
            window = null;
        }

        public void GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Does nothing before Create or after Delete.
            if (window == null)
                return;
            if (effects != e.Effect)
                Update(e.Effect);
            MoveToCursor();
        }

        private void MoveToCursor()
        {
            // Cursor.Position is in screen coordinates, which matches the Location of a top-level
            // form.
            window.Location = new Point(Cursor.Position.X + 16, Cursor.Position.Y + 16);
        }

        private void Paint(object sender, PaintEventArgs e)
        {
            if (image != null)
                e.Graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            // A single item shows no number. The count sits 2 pixels right of the image, at x = 18
            // when there is no image.
            if (count > 1)
                e.Graphics.DrawString(count.ToString(), utilUI.Fonts.DefaultFont, System.Drawing.Brushes.Black, (image?.Width ?? 16) + 2, 0);
            // Drawing half-transparent white over everything marks a drop that is not allowed.
            if (effects == DragDropEffects.None)
                using (Brush dim = new SolidBrush(Color.FromArgb(128, Color.White)))
                    e.Graphics.FillRectangle(dim, window.ClientRectangle);
        }

        private class PreviewForm : Form
        {
            /// <summary>
            /// Showing without activation keeps focus with the control that started the drag.
            /// </summary>
            protected override bool ShowWithoutActivation => true;
        }
    }
}
