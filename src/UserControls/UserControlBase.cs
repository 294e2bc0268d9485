/*
 * Common base for the library's user controls. Its constructor turns on double-buffered user
 * painting, applies the default font, subscribes to the static idle event and counts live
 * instances. Callbacks go to the parent form when it is a FormBase, otherwise to a Callback object
 * the control creates on first use. Drag-and-drop previews are run by the caller:
 * CreateDragDropPreviewImage starts one and sets IsDragDropping, UpdateDragDropPreviewImage
 * changes its effect, and StopDragDrop clears the flag and deletes it. GiveFeedback events are
 * handed to the preview, and added child controls and visibility changes are passed to uiTrtMsg
 * for translation.
 */
using System;
using CutilDotNet.Translation;
using CutilDotNet.Util;
using utilUIDotNet.Util;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using utilUIDotNet.Forms;

namespace utilUIDotNet.UserControls
{
    [ToolboxItem(false)]
    public class UserControlBase : UserControl
    {
        /// <summary>
        /// Shared by every subclass: it goes up in each constructor and down in Dispose.
        /// </summary>
        public static int ControlCount;

        private Callback callback;

        private bool isTranslated;
        private bool isDragDropping;

        private WinFormDragDropPreview dragDropPreview;

        private IContainer components;

        /// <summary>
        /// The flag is set before calling TrtMsg, so a control is translated at most once. Nothing
        /// happens in design mode.
        /// </summary>
        public void Translate()
        {
            if (!isTranslated && !DesignMode)
            {
                isTranslated = true;
                TrtMsg.Translate(this);
            }
        }
        public bool IsDragDropping
        {
            get
            {
                return isDragDropping;
            }
        }

        public UserControlBase()
        {
            isTranslated = false;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
            this.Font = utilUI.Fonts.DefaultFont;
            // A subscription to a static event keeps this control reachable, so Dispose removes
            // the handler again.
            IdleHandler.Idle += new IdleHandler.IdleEventHandler(IdleHandler_Idle);

            callback = null;
            isDragDropping = false;
            ControlCount++;

            dragDropPreview = new WinFormDragDropPreview();
        }

        private void IdleHandler_Idle()
        {
            this.OnIdle();
        }

        protected virtual void OnIdle()
        {
            //override in order to perform processing on application's idle moment
        }

        public bool Callback(DotNetCallbackArgs args)
        {
            return Callback(this, args);
        }
        /// <summary>
        /// Passes the original sender on to a parent FormBase. A control on any other form, or not
        /// yet on a form, uses its own Callback object instead.
        /// </summary>
        public bool Callback(object sender, DotNetCallbackArgs args)
        {
            FormBase ucb = ParentForm as FormBase;
            if (ucb != null)
            {
                return ucb.Callback(sender, args);
            }
            else
            {
                return CallbackStatic(args);
            }
        }

        public bool CallbackStatic(DotNetCallbackArgs args)
        {
            if (callback == null)
            {
                callback = new Callback();  //lazy loading
            }
            return callback.Execute(this, args);
        }


        /// <summary>
        /// IsDragDropping stays true until StopDragDrop is called.
        /// </summary>
        public void CreateDragDropPreviewImage(Image imageItem, int countDragDropItems, DragDropEffects dragDropEffects)
        {
            dragDropPreview.Create(imageItem, countDragDropItems, dragDropEffects);
            isDragDropping = true;
        }
        public void UpdateDragDropPreviewImage(DragDropEffects dragDropEffects)
        {
            dragDropPreview.Update(dragDropEffects);
        }
        public void StopDragDrop()
        {
            isDragDropping = false;
            dragDropPreview.Delete();
        }

        private void UserControlBase_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            dragDropPreview.GiveFeedback(sender, e);
        }
        private void UserControlBase_VisibleChanged(object sender, EventArgs e)
        {
            //bugfix: allows for lateron translation of stringRessources
            uiTrtMsg.Translate(this);
        }

        private void UserControlBase_ControlAdded(object sender, ControlEventArgs e)
        {
            //bugfix: allows for lateron translation of stringRessources
            uiTrtMsg.Translate(e.Control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IdleHandler.Idle -= new IdleHandler.IdleEventHandler(IdleHandler_Idle);
            }
            ControlCount--;

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AllowDrop = true;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "UserControlBase";
            this.VisibleChanged += new EventHandler(this.UserControlBase_VisibleChanged);
            this.ControlAdded += new ControlEventHandler(this.UserControlBase_ControlAdded);
            this.GiveFeedback += new GiveFeedbackEventHandler(this.UserControlBase_GiveFeedback);
            this.ResumeLayout(false);
        }
    }
}
