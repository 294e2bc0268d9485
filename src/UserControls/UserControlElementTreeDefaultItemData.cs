/*
 * Holds the data for a default tree item. It sets up one text item in the default font, uses an
 * arrow as the expand symbol, and creates a UserControlElementTreeDefaultItem as its control.
 * LoadControl lays the item out from both ends before the base load runs. The expand-state image
 * comes first on the left. Left-aligned images follow it. Right-aligned images pack inward from
 * the right edge. The first text fills the space between them.
 */
using System;

namespace utilUIDotNet.UserControls
{
    public class UserControlElementTreeDefaultItemData : 
        UserControlElementTreeItemData
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public UserControlElementTreeDefaultItemData() : 
            base()
        {
            // TextCount must be set before GetTextItem(0) is used.
            this.TextCount = 1;
            this.GetTextItem(0).Font = utilUI.Fonts.DefaultFont;
            this.ExtendStateSymbol = ExtendStateSymbolType.Arrow;
            
        }

        protected override String GetControlType()
        {
            return typeof(UserControlElementTreeDefaultItem).Name;
        }
        protected override UserControlElementItem GenerateControl()
        {
            return new UserControlElementTreeDefaultItem();
        }


        #endregion      
        #region Loading
       
        protected override void LoadControl()
        {
            Int32 extendStateImageLeft = 0;
            // Right edge: the width from the item's x position to the parent's client width, or
            // the item's own width when there is no parent.
            Int32 extendStateImageRight = this.ParentElement != null ? this.ParentElement.ClientSize.Width - this.Location.X : this.Size.Width;

            // LoadExtendStateImage returns the x position at which content after the expand symbol
            // starts.
            extendStateImageLeft = this.LoadExtendStateImage();

            this.SetImagePosition(ref extendStateImageLeft, ref extendStateImageRight);

            if (this.TextCount>0)
            {
                UserControlElementItemData.TextItem main = this.GetTextItem(0);
                main.Left = extendStateImageLeft;
                main.Top = 0;
                // Example: left 20 and right 180 give a text width of 162.
                main.Width = extendStateImageRight - extendStateImageLeft + 2;
                main.Height = this.Size.Height;
            }

            base.LoadControl();
        }

        /// <summary>
        /// Places images from index 1 onward, centred vertically, with 2 pixels after each one.
        /// Example: posLeft 16 and a left-aligned image 16 wide give Left 16 and a new posLeft of
        /// 34. A right-aligned image 16 wide with posRight 180 gets Left 162, which also becomes
        /// the new posRight.
        /// </summary>
        protected virtual void SetImagePosition(ref Int32 posLeft, ref Int32 posRight)
        {
            if (this.ImageCount > 1)
            {
              
                for (Int32 i = 1; i < this.ImageCount; i++)
                {
                    UserControlElementItemData.ImageItem imageItem = this.GetImageItem(i);
                    if (imageItem != null)
                    {
                        imageItem.Top = (this.Size.Height - imageItem.Size.Height) / 2;
                        if (imageItem.Alignment == System.Windows.Forms.HorizontalAlignment.Left)
                        {
                            imageItem.Left = posLeft;
                            posLeft += imageItem.Size.Width + 2;
                        }
                        else
                        {
                            posRight -= imageItem.Size.Width + 2;
                            imageItem.Left = posRight;
                        }
                    }
                }
            }
        }
    
        #endregion
    }          
}
