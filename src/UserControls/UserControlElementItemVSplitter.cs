/*
 * A narrow vertical splitter dragged with the left mouse button. It never moves itself. MouseDown
 * records the screen x where the drag began and the current Left. MouseMove computes a new left
 * edge, and UpdatePos clamps it and raises SplitterMoved only when it differs from Left, leaving
 * the handler to reposition the control. Nothing happens when Movable is false or no handler is
 * attached. OnPaint draws a vertical line down the middle, dotted or solid according to
 * SplitterStyle, when VisibleLine is set.
 */
using System.Windows.Forms;
using System.Drawing;

namespace utilUIDotNet.UserControls
{
    public class UserControlElementItemVSplitter : UserControl
    {
        /// <summary>
        /// Backs the shadowing Visible property, so the base control is told only of real changes.
        /// </summary>
        private bool visible;
        private bool movable;

        private int actPosX;
        private int absStartX;
        private int startX;

        private int minimumPosX;
        private int maximumPosX;

        private bool visibleLine;
        private SplitterStyles splitterStyle;

        private System.ComponentModel.IContainer components;

        public delegate void SplitterMovedEventHandler(UserControlElementItemVSplitter splitter, int newPosX);
        public event SplitterMovedEventHandler SplitterMoved;

        public UserControlElementItemVSplitter()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();

            movable = true;
            this.Cursor = Cursors.VSplit;

            visibleLine = true;
            minimumPosX = 7;
            // A maximum of 0 means UpdatePos applies no upper limit.
            maximumPosX = 0;
            splitterStyle = SplitterStyles.Dot;
            this.BringToFront();
            // The field starts false, so this assignment reaches base.Visible.
            this.Visible = true;
        }
        /// <summary>
        /// Hides Control.Visible and forwards only changed values to the base.
        /// </summary>
        public new bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    base.Visible = value;
                }
            }
        }
        public int MinimumPosX
        {
            get
            {
                return minimumPosX;
            }
        }
        public int MaximumPosX
        {
            get
            {
                return maximumPosX;
            }
        }

        public bool VisibleLine
        {
            get
            {
                return visibleLine;
            }
            set
            {
                visibleLine = value;
            }
        }
        public SplitterStyles SplitterStyle
        {
            get
            {
                return splitterStyle;
            }
            set
            {
                splitterStyle = value;
            }
        }
        public bool Movable
        {
            get
            {
                return movable;
            }
            set
            {
                if (movable != value)
                {
                    movable = value;
                    // The cursor shows whether the splitter can be dragged.
                    if (movable)
                    {
                        this.Cursor = Cursors.VSplit;
                    }
                    else
                    {
                        this.Cursor = Cursors.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Bounds given in reverse are swapped: (300, 50) gives minimum 50 and maximum 300. Left is
        /// then clamped again, which can raise SplitterMoved.
        /// </summary>
        public void SetPosRange(int minPos, int maxPos)
        {
            if (minPos > maxPos)
            {
                maximumPosX = minPos;
                minimumPosX = maxPos;
            }
            else
            {
                maximumPosX = maxPos;
                minimumPosX = minPos;
            }
            UpdatePos(this.Left);
        }

        private void UpdatePos(int newPos)
        {
            if (SplitterMoved != null && movable)
            {
                // Example with the range 7 to 300: 2 becomes 7 and 350 becomes 300. With a maximum
                // of 0, only the lower bound applies.
                if (newPos < minimumPosX)
                {
                    newPos = minimumPosX;
                }
                else if (maximumPosX > 0 && newPos > maximumPosX)
                {
                    newPos = maximumPosX;
                }

                // No event is raised when the clamped position equals the current Left.
                if (this.Left != newPos)
                {
                    SplitterMoved(this, newPos);
                }
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (visibleLine && splitterStyle != SplitterStyles.None)
            {
                // The pen is shared through utilUI.Pens, and its DashStyle is set in place before
                // drawing.
                Pen pen = utilUI.Pens.PropertyItemLine;

                if (splitterStyle == SplitterStyles.Dot)
                {
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                }
                else if (splitterStyle == SplitterStyles.Solid)
                {
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                }
                e.Graphics.DrawLine(pen, this.Width / 2, 0, this.Width / 2, this.Height);
            }
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        private void UserControlElementItemVSplitter_MouseDown(object sender, MouseEventArgs e)
        {
            if (movable && e.Button == MouseButtons.Left)
            {
                // actPosX keeps the grab offset inside the control in client coordinates.
                absStartX = this.PointToScreen(new Point(e.X, e.Y)).X;
                startX = this.Left;
                actPosX = e.X;
            }
        }

        private void UserControlElementItemVSplitter_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the left button, or whose client x equals the grab offset, are
            // ignored.
            if (movable && e.Button == MouseButtons.Left && actPosX != e.X && SplitterMoved != null)
            {
                // Example: grabbed at client x 2, screen x 500, Left 100. At screen x 530 the
                // delta is 30, so the new position is 100 + 30 - 2 = 128.
                int newPos = this.PointToScreen(new Point(e.X, e.Y)).X - absStartX;
                newPos = startX + newPos - actPosX;

                UpdatePos(newPos);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Cursor = Cursors.Default;
            this.Margin = new Padding(0);
            this.Name = "UserControlElementItemVSplitter";
            this.Size = new Size(5, 66);
            this.MouseDown += new MouseEventHandler(this.UserControlElementItemVSplitter_MouseDown);
            this.MouseMove += new MouseEventHandler(this.UserControlElementItemVSplitter_MouseMove);
            this.ResumeLayout(false);
        }
    }
}
