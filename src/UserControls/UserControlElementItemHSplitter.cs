/*
 * Provides a thin horizontal splitter bar that draws an optional dotted or solid line along its
 * bottom pixel row. While it is dragged with the left button, it reports a clamped new top
 * position through SplitterMoved. The control never moves itself. MouseDown records the drag
 * origin in screen and control coordinates, MouseMove turns the current pointer into a proposed
 * top and clamps it to MinimumPosY and MaximumPosY, and the event handler does the actual
 * positioning. Movable turns dragging on or off and switches the cursor to match, while
 * VisibleLine, LineShift and SplitterStyle decide what OnPaint draws.
 */
using CutilDotNet.Util;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using utilUI;

namespace utilUIDotNet.UserControls
{
    public class UserControlElementItemHSplitter : UserControl
    {
        /// <summary>
        /// Shadow of the visibility state, used by the hiding Visible property to skip base updates
        /// when the value has not changed.
        /// </summary>
        private bool visible;
        private bool movable;
        /// <summary>
        /// Drag origin captured on MouseDown: actPosY is the pointer Y inside the control,
        /// absStartY the pointer Y on screen, and startY the control's Top at that moment.
        /// </summary>
        private int actPosY;
        private int absStartY;
        private int startY;
        /// <summary>
        /// Clamp bounds for the reported position; a maximum of 0 means no upper bound is applied.
        /// </summary>
        private int minimumPosY;
        private int maximumPosY;
        private bool visibleLine;
        private int lineShift;
        private SplitterStyles splitterStyle;
        private IContainer components;

        public event SplitterMovedEventHandler SplitterMoved;

        public delegate void SplitterMovedEventHandler(UserControlElementItemHSplitter splitter, int newPosY);


        /// <summary>
        /// Hides Control.Visible so the base is only touched when the value changes; the field
        /// starts false, so the constructor's assignment of true does reach the base.
        /// </summary>
        public new bool Visible
        {
            get { return this.visible; }
            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    base.Visible = value;
                }
            }
        }

        /// <summary>
        /// Both this and MaximumPosY ignore negative values and keep the previous bound.
        /// </summary>
        public int MinimumPosY
        {
            get { return this.minimumPosY; }
            set
            {
                if (value >= 0)
                    this.minimumPosY = value;
            }
        }

        public int MaximumPosY
        {
            get { return this.maximumPosY; }
            set
            {
                if (value >= 0)
                    this.maximumPosY = value;
            }
        }

        public bool VisibleLine
        {
            get { return this.visibleLine; }
            set
            {
                this.visibleLine = value;
                this.Invalidate();
            }
        }

        public int LineShift
        {
            get { return this.lineShift; }
            set
            {
                this.lineShift = value;
                this.Invalidate();
            }
        }

        public SplitterStyles SplitterStyle
        {
            get { return this.splitterStyle; }
            set { this.splitterStyle = value; }
        }

        /// <summary>
        /// Enabling drag shows the horizontal-split cursor and disabling it restores the default
        /// cursor; nothing happens when the value is unchanged.
        /// </summary>
        public bool Movable
        {
            get { return this.movable; }
            set
            {
                if (movable != value)
                {
                    movable = value;
                    if (movable)
                        Cursor = Cursors.HSplit;
                    else
                    {
                        Cursor = Cursors.Default;
                    }

                }
            }
        }

        public UserControlElementItemHSplitter() : base()
        {
            // User painting with double buffering, so the whole control is drawn in OnPaint into a
            // buffer.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            
            InitializeComponent();
            this.movable = true;
            this.Cursor = Cursors.HSplit;
            this.visibleLine = true;
            // The reported top cannot go below 7 unless MinimumPosY is changed, and a maximum of 0
            // leaves the other end unbounded.
            this.minimumPosY = 7;
            this.maximumPosY = 0;
            this.splitterStyle = SplitterStyles.Dot;
            this.lineShift = 0;
            this.BringToFront();
            this.Visible = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing is drawn when the line is switched off or the style is None.
            if (this.visibleLine && this.splitterStyle != SplitterStyles.None)
            {
                Pen pen = utilUI.Pens.PropertyItemLine;
                // The dash style is set on the pen obtained from utilUI.Pens each time before
                // drawing.
                if (this.splitterStyle == SplitterStyles.Dot)
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                else if (this.splitterStyle == SplitterStyles.Solid)
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                // Draws across the last pixel row, from LineShift to the right edge; with the
                // designer height of 3 that row is y = 2.
                e.Graphics.DrawLine(pen, this.lineShift, this.Height - 1,
                    this.Width, this.Height - 1);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        private void UserControlElementItemHSplitter_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.movable && e.Button == MouseButtons.Left)
            {
                // The screen Y is kept so later moves can be measured even though the control
                // itself may have been moved by the handler in between.
                absStartY = this.PointToScreen(new Point(e.X, e.Y)).Y;
                startY = this.Top;
                actPosY = e.Y;
            }
        }

        private void UserControlElementItemHSplitter_MouseMove(object sender, MouseEventArgs e)
        {
            // Reacts only while the left button is held, the pointer is off the row it was grabbed
            // at, and a handler is attached.
            if (this.movable && e.Button == MouseButtons.Left && actPosY != e.Y && SplitterMoved !=null)
            {
                // Example: grabbed at e.Y 1 with screen Y 500 and Top 40; the pointer now at
                // screen Y 520 gives a delta of 20, then 40 + 20 - 1 = 59 as the proposed top.
                int py = this.PointToScreen(new Point(e.X, e.Y)).Y - absStartY;
                py = startY + py - actPosY;
                if (py < this.minimumPosY)
                    py = this.minimumPosY;
                // The upper clamp applies only when MaximumPosY is positive.
                if (py > this.maximumPosY && this.maximumPosY > 0)
                    py = this.maximumPosY;
                SplitterMoved(this, py);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // UserControlElementItemHSplitter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UserControlElementItemHSplitter";
            this.Size = new System.Drawing.Size(66, 3);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.UserControlElementItemHSplitter_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.UserControlElementItemHSplitter_MouseDown);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
