/*
 * Tree control that sets LevelShifting to 18 and exposes the fonts held in Fonts. While an item is
 * dragged, NextDraggedItem returns, for a given scroll direction, the partly hidden item under the
 * pointer, skipping rows whose parent is collapsed.
 */
using System.ComponentModel;
using System.Drawing;
using utilUI;

namespace utilUIDotNet.UserControls
{
    [ToolboxItem(false)]
    public class UserControlElementTreeDefault : UserControlElementTree
    {
        private IContainer components;

        /// <summary>
        /// The bold standard font is the active font from Fonts; StandardFont is its default font.
        /// </summary>
        public Font StandardBoldFont
        {
            get { return Fonts.ActiveFont; }
        }

        public Font StandardFont
        {
            get { return Fonts.DefaultFont; }
        }

		public UserControlElementTreeDefault() : base()
        {
            InitializeComponent();
            LevelShifting = 18;
			DefineLevelShifting(0, 0);
        }

        protected override UserControlElementItemData NextDraggedItem(Point pt, MoveItem scrollTo)
        {
            // Without a scroll direction no item is looked up.
            if (scrollTo == MoveItem.None)
                return null;

            Rectangle rect = Rectangle.Empty;
            UserControlElementItemData resData = null;
            UserControlElementTreeItemData treeItemData = null;
            UserControlElementTreeItemData parentItem = null;

            foreach (UserControlElementItemData itemData in this.AllItemList)
            {
                // Only partly hidden items with a positive height are tested, each against a hit
                // box spanning the full control width at the item's Y.
                if (!itemData.IsFullyVisible && itemData.Size.Height > 0)
                {
                    rect = new Rectangle(0, itemData.Location.Y, this.Width, itemData.Size.Height);
                    if (rect.Contains(pt))
                    {
                        treeItemData = itemData as UserControlElementTreeItemData;
                        parentItem = null;
                        if (treeItemData != null && treeItemData.ParentCollection != null)
                            parentItem = treeItemData.ParentCollection.ParentItem;
                        // An item is accepted if it is not a tree item, has no parent item, or its
                        // parent is expanded; the first such match in AllItemList wins, and null
                        // is returned when none matches.
                        if (treeItemData == null || parentItem == null || parentItem.Expanded)
                        {
                            resData = itemData;
                            break;
                        }
                    }
                }
            }
            return resData;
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
			// UserControlElementTreeDefault
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "UserControlElementTreeDefault";
			this.Size = new System.Drawing.Size(288, 210);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
