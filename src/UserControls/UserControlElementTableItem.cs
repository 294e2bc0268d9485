/*
 * Row control for table items that sends right-clicks to the owning table's context menus and
 * reports text double-clicks through Callback. A right-click that reaches ItemMouseClick opens the
 * table's general menu, while right-clicks on a text or image part open the item menu for this
 * row. Image clicks and double-clicks are handled only while EnabledControl is true; text clicks
 * are not gated that way.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CutilDotNet.Util;

namespace utilUIDotNet.UserControls
{
	[ToolboxItem(false)]
	public class UserControlElementTableItem : UserControlElementItem
	{
        private int id;
        private IContainer components;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Typed view of the base item data; the cast throws if the base holds item data of another
        /// type.
        /// </summary>
        public new UserControlElementTableItemData ItemData
        {
            get { return (UserControlElementTableItemData)base.ItemData; }
        }

		public UserControlElementTableItem() : base()
		{
			InitializeComponent();
            id = 0;
            Visible = true;
		}

        private void UpdateControl(UserControlElementTableItemData itemData, bool sizeChanged)
        {
        }

        protected override void UpdateControl(UpdateControlArgs args)
        {
            base.UpdateControl(args);

            if (args.ItemData != null && args.ItemData is UserControlElementTableItemData)
                UpdateControl((UserControlElementTableItemData)args.ItemData, args.SizeChanged);
        }

        private void ShowContextMenu(MouseEventArgs e, bool itemMenu)
        {
            // Menus appear only when the item belongs to a UserControlElementTable; for any other
            // parent element nothing is shown.
            UserControlElementTable parent = this.ItemData.ParentElement as UserControlElementTable;

            if (parent != null)
            {
                // itemMenu selects between the table's per-item menu, which receives this row, and
                // its general menu, which only receives the mouse event.
                if (itemMenu)
                    parent.ShowContextMenuForItem(this, e);
                else
                    parent.ShowContextMenu(e);
            }
        }

        protected override void ItemMouseClick(MouseEventArgs e)
        {
            base.ItemMouseClick(e);
            // A right-click handled here opens the table's general menu, unlike the text and image
            // handlers, which open the item menu.
            if (e.Button == MouseButtons.Right)
                this.ShowContextMenu(e, false);
        }

        protected override void ItemKeyDown(KeyEventArgs e)
        {
            base.ItemKeyDown(e);
        }

        protected override void TextItemMouseClick(int index, MouseEventArgs e)
        {
            base.TextItemMouseClick(index, e);
            if (e.Button == MouseButtons.Right)
                this.ShowContextMenu(e, true);
        }

        protected override void TextItemMouseDoubleClick(int index, MouseEventArgs e)
        {
            base.TextItemMouseDoubleClick(index, e);
            // The event args carry the parent element, the clicked text index, the mouse event and
            // the modifier keys held at that moment; they go out through Callback after the base
            // handling has run.
            TextItemMouseDoubleClickEventArgs args = new TextItemMouseDoubleClickEventArgs(this.ItemData.ParentElement, index, e, ModifierKeyEventArgs.GetModifier(ModifierKeys));
            Callback(args);
        }

        protected override void ImageItemMouseClick(int index, MouseEventArgs e)
        {
            // While the control is disabled the click is dropped entirely, including the base
            // handling.
            if (this.EnabledControl)
            {
                base.ImageItemMouseClick(index, e);
                if (e.Button == MouseButtons.Right)
                    this.ShowContextMenu(e, true);
            }
        }

        protected override void ImageItemMouseDoubleClick(int index, MouseEventArgs e)
        {
            if (this.EnabledControl)
            {
                base.ImageItemMouseDoubleClick(index, e);
                // Runs after the base double-click handling, with the same image index.
                ExecuteImageItemDoubleClicked(index);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
			// UserControlElementTableItem
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.Name = "UserControlElementTableItem";
			this.Size = new System.Drawing.Size(256, 24);
			this.ResumeLayout(false);

		}


		#endregion
	}
}
