/*
 * Data model for one table row. It lays out an image strip followed by the first text item and
 * computes the row width from the same spacing rules. It lazily owns a child collection and holds
 * a back reference to the collection that contains it, which MoveTo uses to move the row within
 * that collection or into another one. Property changes that affect display go to the parent
 * element as notifications, and the Back key selects the previous item of the parent row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using utilUI;

namespace utilUIDotNet.UserControls
{
    public class UserControlElementTableItemData : UserControlElementItemData
    {
        private UserControlElementTableItemCollection items;
        private UserControlElementTableItemCollection parentCollection;
        private int minimumWidth;
        private bool leaveSpaceForPic;
        private int defaultHeight;
        /// <summary>
        /// Gap used before the images, after them and after each text, scaled for the display DPI.
        /// </summary>
        private int picSpaceX = DpiScale.ScaledValue(2);
        private StringFormat textFormat;
        private bool showText;

        public new UserControlElementTableItem Control
        {
            get { return (UserControlElementTableItem)base.Control; }
            set { base.Control = value; }
        }

	    /// <summary>
	    /// Created on first access with this item as its parent item, so the child collection finds
	    /// its table through this item's ParentCollection.
	    /// </summary>
	    public UserControlElementTableItemCollection Items 
	    {
		    get 
            { 
                if (items == null)
                    items = new UserControlElementTableItemCollection(this);
                return items;
            }
	    }

        public UserControlElementTableItemCollection ParentCollection
        {
            get { return parentCollection; }
            set { parentCollection = value; }
        }

        public bool LeaveSpaceForPic
        {
            get { return leaveSpaceForPic; }
            set 
            { 
                leaveSpaceForPic = value; 
            }
        }

        public int DefaultHeight
        {
            get { return defaultHeight; }
            set 
            { 
                defaultHeight = value; 
            }
        }

        public int MinimumWidth
        {
            get { return minimumWidth; }
            set 
            {
                minimumWidth = value; 
            }
        }

        /// <summary>
        /// Follows the same layout as LoadControl: leading gap, images, trailing gap, then each
        /// text's measured width plus a gap, raised to MinimumWidth. With a gap of 2, one image 16
        /// wide and one text measuring 50, that is 2 + 16 + 2 = 20, then 20 + 50 + 2 = 72; with
        /// MinimumWidth 100 the result is 100. Reading it also repositions the image items.
        /// </summary>
        public int ItemWidth
	    {
            get
            {
                int posX = 0;

                posX = SetImagePosition(picSpaceX, posX);

                if (showText)
                {
                    for (int i = 0; i < TextCount; i++)
                        posX += GetTextItem(i).MeasuredWidth + picSpaceX;
                }

                if (posX < minimumWidth)
                    posX = minimumWidth;

                return posX;
            }
        }

        public StringFormat TextFormat
        {
            get { return textFormat; }
            set 
            {
                // Null and the instance already set are ignored; otherwise the format is assigned
                // to every text item.
                if (value != null && textFormat != value)
                {
                    textFormat = value;

                    for (int i = 0; i < TextCount; i++)
                        GetTextItem(i).StringFormat = textFormat;
                }
            
            }
        }

        public bool ShowText
        {
            get { return showText; }
            set 
            {
                if (showText != value)
                {
                    showText = value;
                    // Only a real change sends the show-text notification.
                    NotifyUpdate(new UserControlElementTable.NotifyUpdateShowText(this));
                }
            }
        }

        public UserControlElementTableItemData() : base()
        {
            // Text is measured, which ItemWidth needs for MeasuredWidth, and one image slot is
            // reserved.
            IsMeasuringText = true;
            ImageCount = 1;

            this.items = null;
            this.Size = DpiScale.ScaledSize(new Size(100, 18));
            // DefaultHeight starts as the DPI-scaled row height of 18.
            this.defaultHeight = Size.Height;
            this.leaveSpaceForPic = true;
            this.showText = true;
            this.HSplitterCount = 0;
            this.minimumWidth = 0;
        }

        /// <summary>
        /// Together with GenerateControl this pairs the data with UserControlElementTableItem rows.
        /// </summary>
        protected override string GetControlType()
        {
            return typeof(UserControlElementTableItem).Name;
        }

        protected override UserControlElementItem GenerateControl()
        {
            return new UserControlElementTableItem();
        }
    
        protected override void LoadControl()
        {
            // Images are placed first and the first text starts right after them; the layout is
            // done before base.LoadControl runs.
            int posX = 0;

            posX = SetImagePosition(picSpaceX, posX);
            posX = SetTextPosition(picSpaceX, posX);

            base.LoadControl();
        }

        protected virtual int SetImagePosition(int ImageSpaceX, int posX)
        {
            ImageItem imageItem = null;

            // The leading gap is added even with no images, but the trailing gap only when
            // ImageCount is positive.
            posX += ImageSpaceX;

            if (ImageCount > 0)
            {
                for (int i = 0; i < ImageCount; i++)
                {
                    imageItem = GetImageItem(i);
                    if (imageItem != null)
                    {
                        imageItem.Left = posX;
                        // Centres each image vertically: a row height of 18 with an image 16 tall
                        // gives Top 1.
                        imageItem.Top = (Size.Height - imageItem.Size.Height) / 2;
                        posX += imageItem.Size.Width;
                    }
                }
                posX += ImageSpaceX;
            }
            return posX;
        }

        protected virtual int SetTextPosition(int ImageSpaceX, int posX)
        {
            if (TextCount > 0)
            {
                // Only the first text item is laid out; it fills the row height and the width left
                // after posX and a trailing gap, for example 100 - (20 + 2) = 78.
                TextItem textItem = GetTextItem(0);

                textItem.Visible = showText;
                textItem.Left = posX; 
                textItem.Top = 0;
                textItem.Height = Size.Height;
                textItem.Width = Size.Width - (posX + ImageSpaceX);
            }
            // posX is returned unchanged.
            return posX;
        }

        internal void NotifyUpdate(UserControlElement.NotifyUpdateBase notifyUpdateBase)
        {
            // Without a parent element the notification is dropped.
            if (this.ParentElement != null)
                this.ParentElement.NotifyUpdate(notifyUpdateBase);
        }

        /// <summary>
        /// A null target is ignored. Within the same collection the item is moved only when the
        /// index differs. Otherwise the old collection removes it, which hides it and its
        /// descendants and clears ParentCollection, and the target then inserts it, setting
        /// ParentCollection again and padding with placeholders if the index is past the end.
        /// </summary>
        public void MoveTo(int index, UserControlElementTableItemCollection parentCollection)
        {
            if (parentCollection == null)
                return;

            if (this.ParentCollection == parentCollection)
            {
                int fromIndex = this.ParentCollection.IndexOf(this);
                if (fromIndex != index)
                    ParentCollection.Move(fromIndex, index);
            }
            else
            {
                if (this.ParentCollection != null)
                    this.ParentCollection.Remove(this);
                parentCollection.Insert(index, this);
            }
        }

        internal override void ChgSelectionOnKeyDown(KeyEventArgs e)
        {
            // Acts on the last selected item, and only when it is table item data.
            if (ParentElement != null && ParentElement.SelectedItems != null && ParentElement.SelectedItems.Count > 0)
            {
                UserControlElementItemData o = ParentElement.SelectedItems.LastItem;
                if (o != null && o is UserControlElementTableItemData)
                {
                    UserControlElementTableItemData itemData = (UserControlElementTableItemData)o;
                    switch (e.KeyCode)
                    {
                        case Keys.Back:
                            // For a nested row, Back asks the parent row for its previous item and
                            // selects it; the key is marked handled whenever a parent item exists,
                            // even when GetPrevItem yields nothing, as this class's override does.
                            if (itemData.ParentCollection != null && itemData.ParentCollection.ParentItem != null)
                            {
                                itemData.ParentCollection.ParentItem.GetPrevItem(false, false, out o);
                                if (o != null)
                                    o.SetSelection(true, true, UserControlElementItem.SelectedChangedEventArgs.States.ButtonBack, UserControlElementItem.ModifierKeyState.None);
                                e.Handled = true;
                            }
                            break;
                        // These keys get no handling here; the base handling below runs for every
                        // key in any case.
                        case Keys.Left:
                        case Keys.Right:
                        case Keys.Add:
                        case Keys.Subtract:
                            break;
                    }
                }
            }

            base.ChgSelectionOnKeyDown(e);
        }

        /// <summary>
        /// Table rows report no next or previous item through either of these overrides.
        /// </summary>
        public override void GetNextItem(bool expandable, bool firstItem, out UserControlElementItemData itemData)
        {
            itemData = null;
        }

        public override void GetPrevItem(bool expandable, bool firstItem, out UserControlElementItemData itemData)
        {
            itemData = null;
        }
	}
}
