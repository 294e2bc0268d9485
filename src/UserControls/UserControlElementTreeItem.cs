using System.ComponentModel;
using System.Windows.Forms;

namespace utilUIDotNet.UserControls
{
	/// <summary>
	/// The tree's item control. Kept out of the designer toolbox; UserControlElementTreeItemData.GenerateControl
	/// creates these controls.
	/// </summary>
	[ToolboxItem(false)]
	public class UserControlElementTreeItem : UserControlElementItem
	{
        private IContainer components;

        /// <summary>
        /// Typed view over the base ItemData. The cast throws if the base holds data of another
        /// type.
        /// </summary>
        public new UserControlElementTreeItemData ItemData
        {
            get { return (UserControlElementTreeItemData)base.ItemData; }
        }

		public UserControlElementTreeItem() : base()
		{
			InitializeComponent();
            Visible = true;
		}

        /// <summary>
        /// Opens a closed item with children and closes an open one. It goes through Expanded, so
        /// the tree's UpdateExpanded handler decides.
        /// </summary>
        public void ToogleExpand()
        {
            if (this.ItemData != null && this.ItemData.Items.Count > 0)
                this.ItemData.Expanded = !this.ItemData.Expanded;
        }

        /// <summary>
        /// itemMenu true asks the parent tree for the item menu, false for the tree-wide menu.
        /// Nothing opens when the parent element is not a UserControlElementTree.
        /// </summary>
        private void ShowContextMenu(MouseEventArgs e, bool itemMenu)
        {
            UserControlElementTree parent = this.ItemData.ParentElement as UserControlElementTree;

            if (parent != null)
            {
                if (itemMenu)
                    parent.ShowContextMenuForItem(this, e);
                else
                    parent.ShowContextMenu(e);
            }
        }

        protected override void ItemMouseClick(MouseEventArgs e)
        {
            base.ItemMouseClick(e);
            // A right click on the row background opens the tree menu, not the item menu.
            if (e.Button == MouseButtons.Right)
                this.ShowContextMenu(e, false);
        }

        protected override void TextItemMouseClick(int index, MouseEventArgs e)
        {
            base.TextItemMouseClick(index, e);
            if (e.Button == MouseButtons.Right)
                this.ShowContextMenu(e, true);
        }

        /// <summary>
        /// A left click on the extend-state symbol, image 0 when it is not custom drawn, opens or
        /// closes the item.
        /// </summary>
        protected override void ImageItemMouseClick(int index, MouseEventArgs e)
        {
            base.ImageItemMouseClick(index, e);
            if (e.Button == MouseButtons.Left && index == 0 &&
                this.ItemData.ExtendStateSymbol != UserControlElementTreeItemData.ExtendStateSymbolType.Custom)
                this.ToogleExpand();
            else if (e.Button == MouseButtons.Right)
                this.ShowContextMenu(e, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// UserControlElementTreeItem
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.Name = "UserControlElementTreeItem";
			this.Size = new System.Drawing.Size(256, 24);
			this.ResumeLayout(false);
		}
	}
}
