/*
 * Implements one tile of the strip: a downscaled bitmap above an optional wrapped caption, over a
 * background painted for the clicked or highlighted state. The scaled bitmap is built once per
 * handle and stored in the parent view's ImageHashTable; tiles with the same handle reuse it, and
 * the last one to drop the handle disposes it. SetItemPosition stacks the image and caption and
 * centres them, and it runs on resize unless setPosition is false. Mouse enter and leave on the
 * tile or its label change the highlight level and the parent's HasFocus, and a click raises Click
 * before marking the tile clicked. ParentView must be set before ImageHandler, Text or painting,
 * because each of these reads it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using utilUI;
using utilUIDotNet.Controls;



namespace utilUIDotNet.UserControls.Basic
{

// -------------------------------------------------------------------------------------------------- //
// ImageListViewItem - class
// -------------------------------------------------------------------------------------------------- //

  [ToolboxItem(false)]
  public class UserControlImageListViewItem : UserControlBase
  {
    public delegate void HighlightChangedEventHandler(UserControlImageListViewItem item);
    /// <summary>
    /// Raised after every change of the highlight level.
    /// </summary>
    public event HighlightChangedEventHandler HighlightChanged;

    public delegate void ClickedEventHandler(UserControlImageListViewItem item);
    /// <summary>
    /// Hides the base Click and carries the tile; clicks on the tile or its label raise it through
    /// ItemClicked.
    /// </summary>
    public event ClickedEventHandler Click;



    private UserControlImageListView parentView;

    /// <summary>
    /// Where the cached image is drawn: its size is the cached image's size, SetItemPosition sets
    /// its location, and it is Empty when there is no image.
    /// </summary>
    private Rectangle imageRect;

    /// <summary>
    /// A Label that contains the Text
    /// </summary>
    private ControlLabel labelItem;

    /// <summary>
    /// a MouseDown and MouseUp bitmapobject
    /// </summary>
    private IntPtr hImage;

    /// <summary>
    /// represents background color of the image in the list item which should be transparent
    /// </summary>
    private Color transparence;

    /// <summary>
    /// Gap in pixels between image and caption, and below the caption.
    /// </summary>
    private int spacing;

    /// <summary>
    /// When false, Resize and OnSizeChanged skip SetItemPosition. The ImageHandler and Text setters
    /// clear it only around their own call of SetItemPosition.
    /// </summary>
    private bool setPosition;

    /// <summary>
    /// A counter, so the separate enter and leave events of the tile and its label each add or
    /// remove one level; the tile is highlighted while it is above zero.
    /// </summary>
    private int highLighted;

    /// <summary>
    /// True while the mouse is down on the tile; it draws a sunken border around the image.
    /// </summary>
    private bool isPressing; 

    /// <summary>
    /// Selected state; it stays until the parent clears it.
    /// </summary>
    private bool clicked;

    private System.ComponentModel.IContainer components;


    public IntPtr ImageHandler
    {
      get
      {
        return hImage;
      }
      set
      {        
        if (hImage != value)
        {          
          object cachedImage = null;
          // The bitmap cached under the old handle is disposed and removed from the shared cache,
          // unless another item still shows it.
          cachedImage = ParentView.ImageHashTable[hImage];
          if (cachedImage != null && !ParentView.Items.Exists(item => item != this && item.ImageHandler == hImage))
          {
            if (cachedImage is Image)
            {
              ((Image)cachedImage).Dispose(); 
            }
            parentView.ImageHashTable.Remove(hImage);
          }

          // A zero handle clears the image and returns before repositioning.
          if (value == IntPtr.Zero)
          {
            hImage = IntPtr.Zero;
            imageRect = Rectangle.Empty;
            return;
          }

          hImage = value;

          cachedImage = ParentView.ImageHashTable[hImage];
          if (cachedImage == null)
          {
            // FromHbitmap makes a managed copy, which is disposed once the scaled bitmap is drawn.
            using (Bitmap image = Image.FromHbitmap(hImage))
            {
              Size scaledBitmapSize = utilUI.DpiScale.ScaledSize(image.Size);
              imageRect.Location = new Point(0, 0);
              // Available width is the tile width less the horizontal margins: 44 - 6 - 6 = 32 at
              // 100 %.
              imageRect.Width = Width - Margin.Horizontal;

              if (scaledBitmapSize.Width > imageRect.Width)
              {
                // The height shrinks by the ratio of the widths. Example: a scaled 100x75 image
                // in a width of 32 gets height 24.
                imageRect.Height = scaledBitmapSize.Height * imageRect.Width / scaledBitmapSize.Width;
              }
              else
              {
                imageRect.Width = scaledBitmapSize.Width;
                imageRect.Height = scaledBitmapSize.Height;
              }

              // The height is clamped to the client height less the vertical margins; the width is
              // kept, so a tall image is squeezed.
              if (imageRect.Height > Height - Margin.Vertical)
              {
                imageRect.Height = Height - Margin.Vertical;
              }

              // The colour is made transparent on the source before scaling.
              if (transparence != Color.Empty)
              {
                image.MakeTransparent(transparence);
              }

              // imageRect sits at (0,0) here, so drawing into it fills the new bitmap exactly.
              Image img = new Bitmap(imageRect.Width, imageRect.Height);
              using (Graphics g = Graphics.FromImage(img))
              {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, imageRect);
              }
              ParentView.ImageHashTable.Add(hImage, img);
            }

          }
          else if (!(cachedImage is Image))
          {
            // A non-Image entry leaves the tile with no image and traces an error.
            imageRect = Rectangle.Empty;
            CutilDotNet.Util.InternalTrace.Error("invalid type");
          }
          else
          {
            // Cached by another item, already at the target size.
            imageRect = new Rectangle(Point.Empty, ((Image)cachedImage).Size);
          }

          setPosition = false;
          SetItemPosition();
          setPosition = true;
        }
      }
    }


    public Color Transparence
    {
      get
      {
        return transparence;
      }
      // Redraws the cached bitmap in place, which changes it for every tile sharing the handle.
      // Its size comes from the raw bitmap without DPI scaling. With a zero handle only the colour
      // is stored.
      set
      {
        if (transparence != value)
        {
          transparence = value;
          if ((hImage != IntPtr.Zero) && (ParentView.ImageHashTable[hImage] != null) && (ParentView.ImageHashTable[hImage] is Image))
          {
            using (Bitmap image = Image.FromHbitmap(hImage))
            {
              imageRect.Location = new Point(0, 0);
              imageRect.Width = Width - Margin.Horizontal;

              if (image.Width > imageRect.Width)
              {
                imageRect.Height = image.Height * imageRect.Width / image.Width;
              }
              else
              {
                imageRect.Width = image.Width;
                imageRect.Height = image.Height;
              }

              if (imageRect.Height > Height - Margin.Vertical)
              {
                imageRect.Height = Height - Margin.Vertical;
              }

              if (transparence != Color.Empty)
              {
                image.MakeTransparent(transparence);
              }

              using (Graphics g = Graphics.FromImage(((Image)ParentView.ImageHashTable[hImage])))
              {
                // Cleared first so pixels from the previous drawing do not remain.
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, imageRect);
              }
            }
            SetItemPosition();
          }
        }
      }
    }


    public string Text
    {
      get
      {
        if (labelItem == null)
        {
          return null;
        }
        return labelItem.Text;
      }
      set
      {
        // Empty text hides the label and clears it; the label is kept for later use.
        if (string.IsNullOrEmpty(value))
        {
          if (labelItem != null)
          {
            labelItem.Visible = false;
            labelItem.Text = "";
          }
        }
        else
        {

          if (labelItem == null)
          {
            labelItem = new ControlLabel();
            labelItem.AutoSize = false;
            labelItem.WordWrap = true;
            // A separate font per label, disposed in Dispose.
            labelItem.Font = new Font(Fonts.SmallFont.Name, 7);
            labelItem.TextAlign = ContentAlignment.MiddleCenter;
            labelItem.MouseEnter += labelItem_MouseEnter;
            labelItem.MouseLeave += labelItem_MouseLeave;
            labelItem.MouseDown += labelItem_MouseDown;
            labelItem.Click += labelItem_Click;
            labelItem.BackColor = Color.Transparent;
            // Set once when the label is created and not changed when the tile is resized.
            labelItem.Width = Width - Margin.Left;

            Controls.Add(labelItem);
          }
          else if (labelItem.Text == value)
          {
            // Unchanged text returns early, so EnableText is not checked again.
            return;
          }

          // Visibility follows the parent's EnableText at the moment the text is set.
          labelItem.Visible = parentView.EnableText;
          labelItem.Text = value;
          setPosition = false;
          SetItemPosition();
          setPosition = true;
        }
      }
    }

    public new Color BackColor
    {
      get
      {
        return base.BackColor;
      }
      // Values are ignored; the background stays White plus the painted highlight.
      set
      {
        // disable backcolor for this control
      }
    }

    /// <summary>
    /// automatically sets the Highlighted state
    /// true:  sets/increases the Highlight level
    /// false: reduces the Highlight level
    /// </summary>
    public bool IsHighlighted
    {
      get
      {
        return (highLighted > 0);
      }
      set
      {
        // Example: entering the tile (1) and then its label (2), and leaving the tile, gives 1, so
        // the tile stays highlighted.
        if (value)
        {
          highLighted++;
        }
        else if (highLighted > 0)
        {
          highLighted--;
        }
      }
    }

    /// <summary>
    /// True;  if thsi item ist clicked (stays in DOWN-Status)
    /// False; if thsi item is not clicked (stays in UP-Status)
    /// </summary>
    public bool IsClicked
    {
      get { return clicked; }
      set
      {
        // A change clears the pressed border and repaints at once.
        if (clicked != value)
        {
          clicked = value;
          isPressing = false;
          Refresh();
        }
      }
    }

    public UserControlImageListView ParentView
    {
      get
      {
        return parentView;
      }
      set
      {
        // Null is ignored, so once set the parent can only be replaced by another view.
        if ((value != null) && (parentView != value))
        {
          parentView = value;
        }
      }
    }

    public UserControlImageListViewItem(): base()
    {
      InitializeComponent();

      base.BackColor = Color.White;

      parentView        = null;
      labelItem         = null;
      hImage            = new IntPtr();
      imageRect         = Rectangle.Empty;
      transparence      = Color.Empty;
      spacing           = 2;
      highLighted       = 0;
      setPosition      = true;
      isPressing        = false;
      clicked           = false;
    }

    /// <summary>
    /// Sets the position of the embeded image and text
    /// Supports dynamic changes of item size
    /// </summary>
    private void SetItemPosition()
    {
      // The image starts at Margin.Top and is centred horizontally; the caption fills from below
      // the image to spacing above the bottom. Example: tile width 44, image 32x24 gives image X =
      // 6 and caption top 6 + 24 + 2 = 32; a 38-wide label gets Left = 3.
      int usedHeight = Margin.Top;
      if (imageRect != Rectangle.Empty)
      {
        imageRect.Y = usedHeight;
        usedHeight = imageRect.Bottom + spacing;

        imageRect.X = (Size.Width - imageRect.Width) / 2;
        if (imageRect.Left < 0)
        {
          imageRect.X = Margin.Left;
        }
      }

      // The caption is positioned only while the parent shows text.
      if ((labelItem != null) && parentView.EnableText)
      {
        labelItem.Top = usedHeight;
        labelItem.Height = ClientRectangle.Bottom - labelItem.Top - spacing;

        labelItem.Left = (Size.Width - labelItem.Width) / 2;
        if (labelItem.Left < 0)
        {
          labelItem.Left = Margin.Left / 2;
        }
      }
    }

    private void ItemClicked()
    {
      // Drops one highlight level and clears the pressed state before the parent handles the
      // click.
      ChangeHighlighting(false);
      if (Click != null)
      {
        // Raised before IsClicked is set, so the parent's ItemClick clears the previous tile
        // first; a click on the selected tile leaves it clicked.
        Click.Invoke(this);
      }

      IsClicked = true;
    }

  #region event handling
    private void UserControlImageListViewItem_Click(object sender, System.EventArgs e)
    {
      ItemClicked();
    }

    private void labelItem_Click(object sender, System.EventArgs e)
    {
      ItemClicked();
    }

    private void ChangeHighlighting(bool highlight)
    {
      IsHighlighted = highlight;
      if (HighlightChanged != null)
      {
        HighlightChanged.Invoke(this);
      }
      isPressing = false;
      Refresh();
    }

    private void UserControlImageListViewItem_MouseEnter(object sender, System.EventArgs e)
    {
      // The parent's setter keeps the counter from going below 0.
      parentView.HasFocus++;
      ChangeHighlighting(true);
    }

    private void UserControlImageListViewItem_MouseLeave(object sender, System.EventArgs e)
    {
      ParentView.HasFocus--;
      ChangeHighlighting(false);
    }

    private void labelItem_MouseEnter(object sender, System.EventArgs e)
    {
      parentView.HasFocus++;
      ChangeHighlighting(true);
    }

    private void labelItem_MouseLeave(object sender, System.EventArgs e)
    {
      parentView.HasFocus--;
      ChangeHighlighting(false);
    }


    private void UserControlImageListViewItem_MouseDown(object sender, MouseEventArgs e)
    {
      // Cleared again by a click or by leaving, both through ChangeHighlighting.
      isPressing = true;
      Refresh();
    }

    private void labelItem_MouseDown(object sender, MouseEventArgs e)
    {
      isPressing = true;
      Refresh();
    }

    private void UserControlImageListViewItem_Resize(object sender, System.EventArgs e)
    {
      // Skipped while ImageHandler or Text is positioning the tile itself.
      if (setPosition)
      {
        SetItemPosition();
      }
    }

    protected override void OnSizeChanged(System.EventArgs e)
    {
      base.OnSizeChanged(e);
      if (setPosition)
      {
        SetItemPosition();
      }
    }
  #endregion

    /// <summary>
    /// Highlights the background of a listviewitem
    /// </summary>
    /// <param name="graphics">the graphics-object to draw on</param>
    public void HighlightBackground(Graphics graphics)
    {
      // Inset by 1 pixel on each side, with corners of radius 3.
      Rectangle rect = new Rectangle(1, 1, ClientRectangle.Width - 2, ClientRectangle.Height - 2);
      int borderRadius = 3;

      using (LinearGradientBrush mybrush = utilUI.Brushes.HighlightBrush(rect, utilUI.Colors.Highlight.OnOver, Color.Transparent))
      {
        utilUI.Draw.RoundFilledRect(graphics, utilUI.Colors.Highlight.OnOver, mybrush, rect, borderRadius, false);
      }
    }

    public void ActiveBackground(Graphics graphics)
    {
      Rectangle rect = new Rectangle(1, 1, ClientRectangle.Width - 2, ClientRectangle.Height - 2);
      int borderRadius = 3;

      Color c = utilUI.Colors.Highlight.OnActive;
      using (LinearGradientBrush mybrush = utilUI.Brushes.HighlightBrush(rect, c, Color.Transparent))
      {
        utilUI.Draw.RoundFilledRect(graphics, c, mybrush, rect, borderRadius, false);
      }
    }




    protected override void OnPaintBackground(PaintEventArgs e)
    {
      base.OnPaintBackground(e);

      // The clicked look wins over the highlight.
      if (IsClicked)
      {
        ActiveBackground(e.Graphics);
      }
      else if (IsHighlighted)
      {
        // Glow
        HighlightBackground(e.Graphics);
      }
    }


    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      object cachedImage = ParentView.ImageHashTable[hImage];

      // Drawn unscaled because the cached bitmap already has imageRect's size.
      if ((cachedImage != null) && (cachedImage is Image))
      {
        e.Graphics.DrawImageUnscaled(((Image)cachedImage), imageRect);
      }

      if (isPressing)
      {
        // The border lies 3 pixels outside the image on every side.
        Rectangle rect = new Rectangle(imageRect.X - 3, imageRect.Y - 3, imageRect.Width + 6, imageRect.Height + 6);
        ControlPaint.DrawBorder3D(e.Graphics, rect, Border3DStyle.Sunken);
      }
    }


    protected override void Dispose(bool disposing)
    {
      // Unhooks the label's handlers and disposes the font created for it in the Text setter.
      if (disposing && (labelItem != null))
      {
        labelItem.MouseEnter -= labelItem_MouseEnter;
        labelItem.MouseLeave -= labelItem_MouseLeave;
        labelItem.Click -= labelItem_Click;
      }
      if (labelItem != null)
      {
        labelItem.Font.Dispose();
      }
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "UserControlImageListViewItem";
      this.MouseLeave += new System.EventHandler(this.UserControlImageListViewItem_MouseLeave);
      base.Click += this.UserControlImageListViewItem_Click;
      this.MouseDown += UserControlImageListViewItem_MouseDown;
      this.Resize += new System.EventHandler(this.UserControlImageListViewItem_Resize);
      this.MouseEnter += new System.EventHandler(this.UserControlImageListViewItem_MouseEnter);
      this.ResumeLayout(false);

    }

  }

}
