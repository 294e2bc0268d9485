/*
 * Serves as the base for labelled controls: a Label on the left and a client control to its right
 * that fills the remaining width. The label width is measured from its text. All labelled siblings
 * under the same parent that share a non-zero LabelSizeGroup get the widest width, so their client
 * controls line up. Measuring runs on the first paint after SetClientControl, and whenever Label
 * or LabelSizeGroup changes after construction. Resize re-places the client control at the stored
 * labelWidth.
 */
using System;

using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using CutilDotNet.Helper;

namespace utilUIDotNet.UserControls
{
    [ToolboxItem(false)]
    public class UserControlLabeledContainer : UserControlBase
    {
        #region Constructor / Destructor

        public UserControlLabeledContainer() : base()
        {
            // While this flag is true, the Label and LabelSizeGroup setters skip CheckLabelSize,
            // so designer code can set them before a client control exists.
            this.initializing = true;
            InitializeComponent();
            this.BackColor = System.Drawing.SystemColors.Control;
            // Subscribed after InitializeComponent, so designer sizing does not run the handler.
            this.Resize+=new EventHandler(UserControlLabelContainer_Resize);
            this.initializing = false;
            this.resizing = false;
        }
        #endregion

        #region Interface
        protected void SetClientControl(Control clientControl)
        {

            this.clientControl = clientControl;
            // Makes the next OnPaint measure the label and position the new client control.
            this.firstPaint = true;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.firstPaint)
            {
                this.CheckLabelSize();
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Hides the inherited member with new and returns the label's margins, not this control's.
        /// </summary>
        public new Int32 MarginLeft { get { return label1.Margin.Left; } }

        public new Int32 MarginRight { get { return label1.Margin.Right; } }

        public String Label
        {
            get { return label1.Text; }
            set
            {
                label1.Text = value;
                if (this.initializing == false) this.CheckLabelSize();
            }
        }

        /// <summary>
        /// Returns 0 for an empty label, otherwise the label width plus both margins. Example:
        /// label1.Width 46 with margins 3 and 3 gives 52.
        /// </summary>
        public Int32 LabelWidth { get { return String.IsNullOrEmpty(this.label1.Text) ? 0 : label1.Width + MarginLeft + MarginRight; } }

        /// <summary>
        /// Starts from this label's width plus 2 and takes the larger LabelWidth of every labelled
        /// sibling in the same group, this control included.
        /// </summary>
        private Int32 GetMaxLabelWidth()
        {
            Int32 maxLabelWidth = label1.Width + 2;



            
            if (this.Parent != null)
            {
                foreach (Control control in this.Parent.Controls)
                {
                    if (control is UserControlLabeledContainer)
                    {
                        UserControlLabeledContainer userControlLabeledContainerControl = (UserControlLabeledContainer)control;
                        if (userControlLabeledContainerControl.LabelSizeGroup == this.LabelSizeGroup)
                        {                    
                            if (userControlLabeledContainerControl.LabelWidth > maxLabelWidth)
                            {
                                maxLabelWidth = userControlLabeledContainerControl.LabelWidth;
                            }
                        }
                    }
                }
            }
            return maxLabelWidth;
        }

      
        /// <summary>
        /// Does nothing when the width is unchanged. Otherwise it places the client control at x =
        /// width with the full height and the remaining width. Example: Width 159 and width 52 give
        /// a client at (52,0) that is 107 wide.
        /// </summary>
        internal void SetLabelWidth(Int32 width)
        {
            if (this.labelWidth != width)
            {
                this.labelWidth = width;
                this.SetControlPosition(new Point(width, 0), new Size(this.Width - width, this.Height));
            }
        }

        private void SetControlPosition(Point location, Size size)
        {
           
            // Location and Size are assigned only when they differ, so an unchanged layout causes
            // no move or resize of the client control.
            if (this.clientControl != null)
            {
                if (this.clientControl.Location.X != location.X || this.clientControl.Location.Y != location.Y) 
                {
                    this.clientControl.Location = location;
                }
                if (this.clientControl.Size.Width != size.Width || this.clientControl.Size.Height != size.Height)
                {
                    this.clientControl.Size = size;
                }
            }
        }

        protected void CheckLabelSize()
        {
            using (Graphics graphics = this.CreateGraphics())
            {
                // The label is sized to its text first, so GetMaxLabelWidth below sees the new
                // width.
                label1.Width = GraphicHelper.DisplayTextWidth(graphics, label1.Text, label1.Font) + this.MarginLeft + this.MarginRight;
                label1.Height = GraphicHelper.DisplayTextHeight(graphics, label1.Text, label1.Font);
            }
            // A group only applies when the number is above 0 and a parent exists. Then every
            // sibling in the group, this one included, gets the group's widest width.
            if (this.labelSizeGroup > 0 && this.Parent!=null)
            {
                Int32 maxLabelWidth = GetMaxLabelWidth();
                if (this.Parent != null)
                {
                    foreach (Control control in this.Parent.Controls)
                    {
                        if (control is UserControlLabeledContainer)
                        {
                            UserControlLabeledContainer userControlLabelGroup = (UserControlLabeledContainer)control;
                            if (userControlLabelGroup.LabelSizeGroup == this.LabelSizeGroup)
                            {
                                userControlLabelGroup.SetLabelWidth(maxLabelWidth);
                            }
                        }
                    }
                }
            }
            else
            {
                // An ungrouped control, or one without a parent, uses only its own LabelWidth.
                this.SetLabelWidth(this.LabelWidth);
            }
           
        }

        public Int32 LabelSizeGroup
        {
            get { return this.labelSizeGroup; }
            set {
                // Regrouping remeasures at once, except during construction.
                this.labelSizeGroup = value;
                if (this.initializing == false)
                {
                    this.CheckLabelSize();
                }
            }
        }
        #endregion

        #region Implementation
        private Int32 labelSizeGroup;
        private Int32 labelWidth;
        private Boolean initializing;
        private Control clientControl;
        private Boolean firstPaint;
        private Boolean resizing;

        private void UserControlLabelContainer_Resize(Object sender, EventArgs e)
        {
            // The flag stops a nested Resize, raised while the client control is being placed,
            // from re-entering.
            if (this.resizing == false) 
            {
                this.resizing = true;
                this.SetControlPosition(new Point(this.labelWidth, 0), new Size(this.Width - this.labelWidth, this.Height));
                this.resizing = false;
            }
        }
      
        #endregion
        #region IDisposable-Member

        /// <summary>
        /// Die nicht verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(Boolean disposing)
        {
            // components stays null unless the designer creates it, so the check is needed before
            // disposing it.
            if (disposing && (this.components != null)) this.components.Dispose();

            base.Dispose(disposing);   
        }

        #endregion )

        #region Vom Komponenten-Designer generierter Code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(1, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            // 
            // UserControlLabeledContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.label1);
            this.Name = "UserControlLabeledContainer";
            this.Size = new System.Drawing.Size(159, 23);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
