/*
 * The visual control for one tree item. It turns left-button mouse moves into drag-and-drop starts
 * and reports drag enter, over, drop and leave and text clicks to the owning UserControlElement.
 * It does this by building event-args objects and passing them through Callback or CallbackStatic.
 * The return value decides whether the default action, expanding or ending an edit, still runs.
 * Three pieces of state are shared across the handlers. expandItemTime holds a pending auto-expand
 * deadline, with DateTime.MaxValue meaning none. dragStartTime is the moment a drag began or
 * entered this item. itemDragDropRegion is a lazily computed region that UpdateControl resets. A
 * selected item also paints a gradient highlight behind its first text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace utilUIDotNet.UserControls
{
    [ToolboxItem(false)]
    public class  UserControlElementTreeDefaultItem :
        UserControlElementTreeItem
    {
        #region Constructor and Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public UserControlElementTreeDefaultItem()
            : base()
        {

            // MaxValue means no auto-expand is pending. ItemDragOver compares it with
            // DateTime.Now, so it never fires until ItemDragEnter sets a real deadline.
            this.expandItemTime = DateTime.MaxValue;
            this.InitializeComponent();

            // Empty means the region has not been computed yet. ItemMouseMove asks
            // SetitemDragDropRegion for it on the next left-button move.
            this.itemDragDropRegion = Rectangle.Empty;
        }        
        #endregion 

        #region Interface

        /// <summary>
        /// Ruft die Daten der UserControlElementTreeDefaultItem-Komponente ab.
        /// </summary>
        public UserControlElementTreeDefaultItemData ItemData { get { return (UserControlElementTreeDefaultItemData)base.ItemData; } }

      
        #endregion

        #region Editing

        /// <summary>
        /// Works on the last item of the parent element's selection, not necessarily on this item.
        /// With stopEditing false, it returns true at the first text item found in edit mode. With
        /// stopEditing true, it calls EndEdit(true) on every text item in edit mode and returns
        /// false. It also returns false when there is no ItemData, parent element or last selected
        /// item.
        /// </summary>
        bool EditingMode(bool stopEditing)
        {
            if (ItemData != null)
            {
                UserControlElementItemDataSelectedCollection selectedCol = ItemData.ParentElement != null ? ItemData.ParentElement.SelectedItems : null;
                // LastItem is cleared when that item is unselected while others stay selected.
                if (selectedCol != null && selectedCol.Count > 0 && selectedCol.LastItem != null)
                {
                    UserControlElementItemData selectedItem = selectedCol.LastItem;
                    for (int i = 0; i < selectedItem.TextCount; i++)
                    {
                        if (selectedItem.GetTextItem(i).EditMode)
                        {
                            if (stopEditing == false)
                            {
                                return true;
                            }
                            else
                            {
                                selectedItem.GetTextItem(i).EndEdit(true);
                            };
                        }
                        
                    }
                }
               
            }
            return false;

        }

        
        #endregion
        #region Drag Drop
        private const Int32 ConstStartDragDist = 5;
        private Rectangle itemDragDropRegion;
        /// <summary>
        /// UpdateControl
        /// </summary>
        /// <param name="itemData"></param>
        /// <param name="dataItemChanged"></param>
        /// <param name="sizeChanged"></param>
        private void UpdateControl(
            UserControlElementTreeItemData itemData,
            bool dataItemChanged,
            bool sizeChanged)
        {
            // The cached region is dropped only when both the data item and the size changed, so
            // the next left-button move recomputes it.
            if (dataItemChanged && sizeChanged)
            {
                if (this.itemDragDropRegion != Rectangle.Empty)
                {
                    this.itemDragDropRegion = Rectangle.Empty;
                }
            }

        }
        /// <summary>
        /// The base update runs first. The tree-specific reset applies only when the item data is a
        /// UserControlElementTreeItemData.
        /// </summary>
        protected override void UpdateControl(UpdateControlArgs args)
        {
            base.UpdateControl(args);
            if (args.ItemData != null && 
                args.ItemData is UserControlElementTreeItemData)
            {
                this.UpdateControl(
                    (UserControlElementTreeItemData)args.ItemData,
                    args.DataItemChanged,
                    args.SizeChanged);
            }
            
        }
    
  
        private DateTime expandItemTime;
        /// <summary>
        /// Set when this item starts a drag and again when a drag enters it. ItemDragOver passes
        /// the time since then to the callback.
        /// </summary>
        private DateTime dragStartTime;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Starts a drag only for the left button, and only while the parent is neither
        /// rectangle-selecting nor already dragging. Returning without action on every other move
        /// is what lets small jitters through.
        /// </summary>
        private void CreateDragDropEvent(UserControlElement parent,MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left &&
                     parent!=null &&
                     parent.IsRectangleSelecting == false &&
                     parent.IsDragDropping == false)
            {
                // PointToClient is applied to MouseDownPos, so that value is held in screen
                // coordinates, while e.X and e.Y are in client coordinates of this control.
                Point mousePos = this.PointToClient(this.MouseDownPos);
                // The distance is the sum of the x and y offsets. A mouse-down at (10,10) and a
                // move to (13,13) gives 6 > 5 and starts a drag. A move to (12,13) gives 5 and
                // does not.
                if (( Math.Abs( mousePos.X - e.X) + Math.Abs(mousePos.Y - e.Y)) > UserControlElementTreeDefaultItem.ConstStartDragDist)
                {
                    DragStartEventArgs args = new DragStartEventArgs(parent);
                    args.AllowedEffect = DragDropEffects.Move | DragDropEffects.Copy;
                                                      
                    // A true result means a handler took the request. The handler may fill
                    // args.Data; without data no DoDragDrop happens, but StopDragDrop still runs.
                    if (this.CallbackStatic(args) == true)
                    {
                        if (args.Data != null)
                        {                            
                           
                            Image dragPreviewImage = null;
                            // A negative DragImageItem means no preview image. Otherwise it
                            // indexes the parent's ImageList.
                            if (this.ItemData.DragImageItem >= 0)
                            {
                                dragPreviewImage = parent.ImageList[this.ItemData.DragImageItem];
                            }

                            // The preview is told how many items are selected, so it can reflect a
                            // drag of the whole selection.
                            parent.CreateDragDropPreviewImage(dragPreviewImage,parent.SelectedItems.Count, DragDropEffects.Move);
                            // Taken before DoDragDrop, which blocks until the drop completes;
                            // ItemDragEnter takes it again as the drag comes over an item.
                            this.dragStartTime = DateTime.Now;
                            parent.DoDragDrop(args.Data, args.AllowedEffect);
                                                       
                        }
                        // Runs after DoDragDrop returns, or right away when no data was supplied,
                        // whenever the callback returned true.
                        parent.StopDragDrop();
                    }
                }
            }
        }


        /// <summary>
        /// Hook for subclasses. Here it returns Empty, so ItemMouseMove never starts a drag from
        /// the item body. The result is only tested for emptiness, not hit-tested against the
        /// mouse.
        /// </summary>
        protected virtual Rectangle SetitemDragDropRegion()
        {
            return Rectangle.Empty;
        }

        #endregion
         
        #region Control Events

        protected override void ItemMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // ExecuteItemDoubleClicked returns false when nothing handled the double-click,
                // and only then does the item toggle its expansion.
                if (!this.ExecuteItemDoubleClicked(0))
                {
                    ToogleExpand();
                }
            }
        }
        /// <summary>
        /// ItemMouseMove
        /// </summary>
        /// <param name="e"></param>
        protected override void ItemMouseMove(MouseEventArgs e)
        {
            bool baseCall = true;
            if (e.Button == MouseButtons.Left &&
                 this.ItemData != null &&
                 this.ItemData.ParentElement != null)
            {
                if (this.itemDragDropRegion == Rectangle.Empty)
                {
                    this.itemDragDropRegion = this.SetitemDragDropRegion();
                }

                    
                // With a non-empty region, drag detection replaces the base mouse-move behaviour
                // for this move.
                if (this.itemDragDropRegion!=Rectangle.Empty)
                {
                    this.CreateDragDropEvent(this.ItemData.ParentElement,e);
                    baseCall = false;
                }
               
            }
            if (baseCall)
            {
                base.ItemMouseMove(e);
            }
          
        }
       

        protected override void ItemDragEnter( DragEventArgs e)
        {
            if (this.ItemData == null)
            {
                return;
            }
            // ItemDragOver reports the time since the drag came over this item, wherever it started.
            this.dragStartTime = DateTime.Now;

            // The DragEnter callback chooses the effect, and the parent's preview image is updated
            // to match it. The base call is made only when a parent element exists.
            if (this.ItemData.ParentElement != null)
            {
                DragEnterEventArgs args = new DragEnterEventArgs(this.ItemData.ParentElement, e.Data, e.AllowedEffect, e.KeyState);
                if (this.CallbackStatic(args))
                {
                    e.Effect = args.DragDropEffect;
                    this.ItemData.ParentElement.UpdateDragDropPreviewImage(e.Effect);
                }
                base.ItemDragEnter(e);
            }
            // Only a collapsed item with children schedules an auto-expand. The deadline is
            // utilUI.Times.AutoExpandTreeItem milliseconds from now.
            if (this.ItemData.Items != null && this.ItemData.Items.Count > 0 && this.ItemData.Expanded == false)
            {
                this.expandItemTime = DateTime.Now.AddMilliseconds(utilUI.Times.AutoExpandTreeItem);
            }
        }       
    
        protected override void ItemDragOver(DragEventArgs e)
        {
           
            DragOverEventArgs args = new DragOverEventArgs(this.ItemData.ParentElement, e.Data, e.AllowedEffect, e.KeyState, DateTime.Now - this.dragStartTime);
          

            
            // The effect and preview are updated only when the callback changes the effect, so the
            // preview is not redrawn on every DragOver.
            if (this.CallbackStatic(args) && e.Effect!=args.DragDropEffect)
            {
                e.Effect = args.DragDropEffect;
                this.ItemData.ParentElement.UpdateDragDropPreviewImage(e.Effect);
            }
            // Once the deadline has passed, each later DragOver sets Expanded again, until a drop
            // or leave resets the deadline to MaxValue.
            if (this.expandItemTime <= DateTime.Now)
            {
                this.ItemData.Expanded = true;
            }
        }
       
        protected override void ItemDragDrop(DragEventArgs e)
        {
            // A drop cancels any pending auto-expand before the drop callback runs.
            this.expandItemTime = DateTime.MaxValue;

            if (this.ItemData != null && this.ItemData.ParentElement != null)
            {
                DragDropEventArgs args = new DragDropEventArgs(this.ItemData.ParentElement, e.Data);
                this.CallbackStatic(args);
            }
        }
       
        protected override void ItemDragLeave(EventArgs e)
        {
            // Leaving the item also cancels the pending auto-expand, so hovering briefly does not
            // expand the item later.
            this.expandItemTime = DateTime.MaxValue;
            if (this.ItemData != null && this.ItemData.ParentElement != null)
            {
                DragLeaveEventArgs args = new DragLeaveEventArgs(this.ItemData.ParentElement);
                this.CallbackStatic(args);
            }
        }
       

        /// <summary>
        /// The base handler runs first. If the callback does not handle the click, a left or right
        /// click ends every edit in progress on the last selected item.
        /// </summary>
        protected override void TextItemMouseClick(Int32 index, MouseEventArgs e)
        {
            base.TextItemMouseClick(index, e);
            TextItemMouseClickEventArgs args = new TextItemMouseClickEventArgs(this.ItemData.ParentElement, index, e, ModifierKeyEventArgs.GetModifier(Control.ModifierKeys));
            if (this.Callback(args) == false)
            {
                if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) this.EditingMode(true);                
            }
        }
        protected override void TextItemMouseDoubleClick(Int32 index, MouseEventArgs e)
        {
            base.TextItemMouseDoubleClick(index, e);
            TextItemMouseDoubleClickEventArgs args = new TextItemMouseDoubleClickEventArgs(this.ItemData.ParentElement, index, e, ModifierKeyEventArgs.GetModifier(Control.ModifierKeys));
            // An unhandled left double-click on a text toggles expansion, like a double-click on
            // the item itself.
            if (this.Callback(args) == false)
            {
                if (e.Button == MouseButtons.Left)
                {
                    this.ToogleExpand();
                }                
            }
        }
        /// <summary>
        /// Left empty and without a base call, so a mouse-down on a text item does nothing here.
        /// </summary>
        protected override void TextItemMouseDown(Int32 index, MouseEventArgs e)
        {
         
        }
        /// <summary>
        /// Unlike ItemMouseMove, this does not check itemDragDropRegion, so a drag can always start
        /// from a text item.
        /// </summary>
        protected override void TextItemMouseMove(Int32 index, MouseEventArgs e)
        {          
          
            if (e.Button == MouseButtons.Left &&
                 this.ItemData != null &&
                 this.ItemData.ParentElement != null)
            {
                this.CreateDragDropEvent(this.ItemData.ParentElement, e);
            }
        }
      
        /// <summary>
        /// Left empty and without a base call, so a mouse-up on a text item does nothing here.
        /// </summary>
        protected override void TextItemMouseUp(Int32 index, MouseEventArgs e)
        {
            
        }

        protected override void ImageItemMouseMove(Int32 index, MouseEventArgs e)
        {
            
           
            // Image 0 never starts a drag; only images from index 1 onward do.
            if (e.Button == MouseButtons.Left && index>0 &&
                 this.ItemData != null &&
                 this.ItemData.ParentElement != null)
            {
                this.CreateDragDropEvent(this.ItemData.ParentElement, e);
            }

        }
        #endregion
        #region Paint

        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.ItemData != null && this.ItemData.TextCount>0)
            {
                UserControlElementItemData.TextItem main = this.ItemData.GetTextItem(0);
                if (this.ItemData.Selected)
                {
                    // Example: with main.Left 20 and a display rectangle of 200 by 24, the region
                    // is x 19, y main.Top, width 179 and height 22. It is drawn before
                    // base.OnPaint, so the text paints over it.
                    Rectangle mainRegion = new Rectangle(main.Left - 1, main.Top, this.DisplayRectangle.Width - main.Left - 1, this.DisplayRectangle.Height - 2);
                    
                    this.DrawGradientBrush(e.Graphics, mainRegion, SystemColors.Highlight, 75);
                    
                }
            }
            base.OnPaint(e);
        }

        #endregion

        #region IDisposable-Member
           
        /// <summary>
        /// Die nicht verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

      
        #endregion
        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // UserControlElementTreeDefaultItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "UserControlElementTreeDefaultItem";
            this.Size = new System.Drawing.Size(389, 363);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
