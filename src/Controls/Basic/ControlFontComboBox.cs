namespace utilUIDotNet.Controls.Basic
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.ComponentModel;
/// <summary>
///  Eine ComboBox für fontfamily.
/// </summary>
/// <version> l.18 - 2004-05-07 </version>
public class ControlFontComboBox : ComboBox
{
  #region Attribute
  private Font headerFont;
  private Font unknownFont;
  private SolidBrush brushText;
  private SolidBrush brushHighlight;
  private List<string> headerList;
  private Hashtable headerPositionList;
  private Rectangle drawingRect;
  private int selectedIndex;
  /// <summary>
  /// Erforderliche Designervariable.
  /// </summary>
  private System.ComponentModel.IContainer components;
  #endregion

  #region Konstruktoren und Destruktor
  /// <summary>
  ///  Erzeugt eine neue Instanz.
  /// </summary>
  public ControlFontComboBox()
  {
    InitializeComponent();
    Initialize();
  } // Ende ControlFontComboBox 

  /// <summary>
  ///  Erzeugt eine neue Instanz.
  /// </summary>
  /// <param name="container"> Der Container. </param>
  public ControlFontComboBox(IContainer container)
  {
    // Registering with the container means the container disposes this control along with its
    // other components.
    container.Add(this);
    InitializeComponent();
    Initialize();
  } // Ende ControlFontComboBox2 

  /// <summary>
  ///  Gibt verwendete Resourcen frei.
  /// </summary>
  /// <param name="disposing"> Wahr, wenn verwaltete Resourcen freigegeben werden sollen. </param>
  protected override void Dispose(bool disposing)
  {
    // These four objects are created in Initialize, which both constructors call, so Initialize
    // must have run before disposal.
    if (disposing) 
    {
      brushHighlight.Dispose();
      brushText.Dispose();
      headerFont.Dispose();
      unknownFont.Dispose();
    } // End if
    if(disposing && components != null)
    {
      components.Dispose();
    } // End if
    base.Dispose(disposing);
  } // End Dispose

  /// <summary>
  ///  Dient der Initialisierung nach dem Konstuktor auch vom Designer aus.
  /// </summary>
  public void Initialize()
  {
    this.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
    this.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
    // OwnerDrawVariable makes MeasureItem run for each entry, which is what lets header rows be
    // taller than the others.
    this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
    this.DropDownHeight = 225;
    this.DropDownWidth = 220;
    this.Sorted = false;

    this.headerFont = new System.Drawing.Font(utilUI.Fonts.DefaultFont.FontFamily, 10, FontStyle.Bold);
    this.unknownFont = new System.Drawing.Font(utilUI.Fonts.DefaultFont.FontFamily, 10, FontStyle.Regular);
    selectedIndex = -1;
    this.headerList = new List<string>();
    this.headerPositionList = new Hashtable(); 
    this.brushText = new SolidBrush(SystemColors.ControlText); 
    this.brushHighlight = new SolidBrush(utilUI.Colors.Highlight.OnOver);
  } // End Initialize
  #endregion

  #region interne Attribute und Eigenschaften
  /// <summary>
  ///  Damit Tastaturbedienung immer funktioniert.
  /// </summary>
  public override int SelectedIndex 
  {
    get
    {
      return base.SelectedIndex;
    } 
    set
    {
      // Out-of-range values, -1 included, are ignored, so the selection cannot be cleared through
      // this property. selectedIndex mirrors only accepted values.
      if (value > -1 && value < this.Items.Count)
      {
        selectedIndex = value;
        base.SelectedIndex = value;
      } // End if
    } // End set SelectedIndex
  } // End einstellung

  /// <summary>
  /// Both properties index Items by SelectedIndex and need a current selection; with none,
  /// Items[-1] throws.
  /// </summary>
  public Font SelectedFont { get { return utilUI.Fonts.GetFont((string)this.Items[this.SelectedIndex]); } } 
  public string SelectedFontName { get { return (string)this.Items[this.SelectedIndex]; } } 
  #endregion

  #region API
  /// <summary>
  /// Den Kopf über einem Eintrag setzen.
  /// </summary>
  /// <param name="index"> Der Index an dem der Kopf angezeigt wird. </param>
  /// <param name="text"> Der Text der angezeigt wird. </param>
  public void AddHeader(int index, string text)
  {
    // The Hashtable indexer yields null for an absent key, so only the first header at an index is
    // also recorded in headerList. A repeat call for the same index replaces the text in
    // headerPositionList and leaves headerList unchanged.
    if (headerPositionList[index] == null)
    {
      this.headerList.Add(text);
    }
    else
    {
      this.headerPositionList.Remove(index);
    }
    this.headerPositionList.Add(index, text);
  } // End AddHeader

  /// <summary>
  ///  Fügt einen Eintrag hinzu.
  /// </summary>
  /// <param name="fontFamily"> Die FontFamily die hinzugefügt wird. </param>
  /// <returns> Den Index des neuen Eintrags oder -1 wenn fehlgeschlagen. </returns>
  public int AddItem(FontFamily fontFamily)
  {
    if (fontFamily != null) 
    {
      return this.Items.Add(fontFamily.Name);
    } 
    else
    {
      return -1;
    } // End if
  } // End AddItem

  /// <summary>
  ///  Fügt einen Eintrag hinzu.
  /// </summary>
  /// <param name="fontFamilyName"> Der FamilyName des Fonts der hinzugefügt werden soll. </param>
  /// <returns> Den Index des neuen Eintrags oder -1 wenn fehlgeschlagen. </returns>
  public int AddItem(string fontFamilyName)
  {
    // An empty name returns -1 instead of adding a blank row. The name itself must not be null.
    if (fontFamilyName.Length > 0) 
    {
      return this.Items.Add(fontFamilyName);
    } 
    else
    {
      return -1;
    } // End if
  } // End AddItem

  /// <summary>
  ///  Setzt einen Eintrag neu.
  /// </summary>
  /// <param name="index"> Der Index des Eintrags der geändert werden soll. </param>
  /// <param name="fontFamilyName"> Der FamilyName des Fonts der an diese Stelle gesetzt werden soll. </param>
  public void SetItem(int index, string fontFamilyName)
  {
    // Empty names, indices past the end and unchanged names leave the list untouched.
    if ((fontFamilyName.Length > 0) && (this.Items.Count > index) && ((string)this.Items[index] != fontFamilyName))
    {
      Items[index] = fontFamilyName;
    } // End if
  } // End SetItem
  #endregion

  #region Events
  private void ControlFontComboBox_MeasureItem(object sender, MeasureItemEventArgs e)
  {
    if (e.Index == -1 || e.Index >= Items.Count) 
      return;
    e.ItemWidth = this.Width;
    if (this.headerPositionList[e.Index] != null)
    {
      // Header rows are twice the normal 21 pixels. DrawItem gives the upper half (42 / 2 = 21) to
      // the header band and the lower half to the font name, so the name sits at the same height
      // as in a plain row.
      e.ItemHeight = 42;
    }
    else
    {
      e.ItemHeight = 21;
    } // End if
  } // End ControlFontComboBox_MeasureItem

  private void ControlFontComboBox_DrawItem(object sender, DrawItemEventArgs e)
  {
    if (e.Index == -1 || e.Index >= this.Items.Count) 
      return;
    // Entries are painted only in the open list; the closed box gets nothing from this handler.
    if (this.DroppedDown)
    {
      int headerHeight = 0;
      int acceptedLeftIndent = 7;
      Rectangle bounds = e.Bounds;
      bounds.Width = this.Width;
      if ((e.State & DrawItemState.None) == 0) 
        e.Graphics.FillRectangle(Brushes.White, bounds);
      e.Graphics.TextRenderingHint = utilUI.Fonts.TextRenderingHint;
      using (StringFormat sf = new StringFormat())
      {
        sf.FormatFlags = StringFormatFlags.NoWrap;
        sf.LineAlignment = StringAlignment.Center;
        string headerText = (string)this.headerPositionList[e.Index];
        if (headerText != null)
        {
          headerHeight = e.Bounds.Height / 2;
          this.drawingRect = new Rectangle(bounds.X + 2, bounds.Y, bounds.Width - 2, headerHeight); 
          using (LinearGradientBrush border = utilUI.Brushes.BackgroundBrush(this.drawingRect, Color.Transparent, Color.FromArgb(60, Color.Black)))
          {
            e.Graphics.FillRectangle(border, this.drawingRect);
            e.Graphics.DrawString(headerText, this.headerFont, SystemBrushes.ControlText, this.drawingRect, sf);
          } // End using
          // The name gets the lower half, indented by 7 pixels. For example, a 42-pixel row at Y =
          // 0 draws the name in Y 21 to 42.
          this.drawingRect = new Rectangle(bounds.X + acceptedLeftIndent, bounds.Y + headerHeight, bounds.Width - acceptedLeftIndent, headerHeight); 
        }
        else
        {
          this.drawingRect = new Rectangle(bounds.X + acceptedLeftIndent, bounds.Y, bounds.Width - acceptedLeftIndent, bounds.Height); 
        } // End if
        if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) 
        {
          using (SolidBrush highlight = new SolidBrush(utilUI.Colors.Highlight.OnOver))
          {
            // The highlight starts at x = 0 and is widened by the indent, so it also covers the
            // 7-pixel strip left of the name, but never the header band above.
            e.Graphics.FillRectangle(highlight, 0, this.drawingRect.Y, this.drawingRect.Width + acceptedLeftIndent, this.drawingRect.Height);
          } // End using
        } // End if
        headerText = (string) this.Items[e.Index];
        // Families that utilUI.Fonts cannot resolve fall back to unknownFont, so the name is still
        // listed.
        Font font = utilUI.Fonts.GetFont((string)this.Items[e.Index]);
        if (font == null)
        {
          font = this.unknownFont;
        } // End if
        e.Graphics.DrawString(headerText, font, SystemBrushes.ControlText, this.drawingRect, sf);
      } // End using
    } // End if
  } // End ControlFontComboBox_DrawItem

  private void ControlFontComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
  {
    if (selectedIndex != this.SelectedIndex)
    {
      selectedIndex = this.SelectedIndex;
    } // End if
  } // End ControlFontComboBox_SelectedIndexChanged

  private void ControlFontComboBox_SelectedValueChanged(object sender, System.EventArgs e)
  {
    // An empty selection falls back to the first entry. The overridden setter ignores this when
    // the list is empty.
    if (this.SelectedIndex < 0)
    {
      this.SelectedIndex = 0;
    } // End if
  } // End ControlFontComboBox_SelectedValueChanged

  private void ControlFontComboBox_SelectionChangeCommitted(object sender, System.EventArgs e)
  {
    if (this.SelectedIndex < 0)
    {
      this.SelectedIndex = 0;
    } // End if
  } // End ControlFontComboBox_SelectionChangeCommitted

  private void ControlFontComboBox_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
  {
    // Return confirms the current text. The entry is looked up case-insensitively and reselected;
    // if nothing matches, entry 0 is taken.
    if (e.KeyCode == Keys.Return)
    {
      foreach (object o in this.Items)
      {
        if (string.Equals(this.Text, o.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          this.SelectedItem = o;
          this.SelectedIndex = this.Items.IndexOf(o);
          return;
        } // End if
      } // End foreach
      this.SelectedIndex = 0;
    } // End if
  } // End ControlFontComboBox_PreviewKeyDown

  private void ControlFontComboBox_SizeChanged(object sender, System.EventArgs e)
  {
    // Keeps the list as wide as the box. MeasureItem and DrawItem also use Width for each row.
    this.DropDownWidth = this.Width;
  } // End ControlFontComboBox_SizeChanged
  #endregion

  #region Vom Designer erzeugter Code
  /// <summary>
  /// Erforderliche Methode für die Designerunterstützung.
  /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
  /// </summary>
  private void InitializeComponent()
  {
    // 
    // ControlFontComboBox
    // 
    this.SuspendLayout();
    this.DrawItem += new System.Windows.Forms.DrawItemEventHandler(ControlFontComboBox_DrawItem);
    this.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(ControlFontComboBox_MeasureItem);
    this.SelectionChangeCommitted += new EventHandler(ControlFontComboBox_SelectionChangeCommitted);
    this.SelectedIndexChanged += new EventHandler(ControlFontComboBox_SelectedIndexChanged);
    this.SizeChanged += new EventHandler(ControlFontComboBox_SizeChanged);
    this.PreviewKeyDown += new PreviewKeyDownEventHandler(ControlFontComboBox_PreviewKeyDown);
    this.SelectedValueChanged += new EventHandler(ControlFontComboBox_SelectedValueChanged);
    this.ResumeLayout(false);
  } // End InitializeComponent
  #endregion
} // End ControlFontComboBox
} // End namespace
