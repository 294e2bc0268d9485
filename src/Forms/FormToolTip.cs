/*
 * Draws a custom tooltip window with an optional title, body text, image and a list of label/text
 * rows that can carry icons. SetToolTip stores the content, sizes the window through CalcSize,
 * places it near the cursor and arms the reshow timer. That timer's tick calls Show, which does
 * nothing unless the mouse is inside the stored bounds. Show arms the hide timer, and its tick
 * hides the window and arms the reshow timer again. CalcSize fills the layout fields contextWidth,
 * titleHeight and textHeight that OnPaint reads, so it has to run before painting. One shared
 * instance is reached through ToolTip and dropped again when the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CutilDotNet.Util;

namespace utilUIDotNet.Forms;

using utilUI;

public class FormToolTip : Form
{
    /// <summary>
    /// One row of the context list. The label is drawn with a trailing colon, the text sits in a
    /// shared column to its right, and the optional icon is drawn in front of the label.
    /// </summary>
    public class ToolTipContext
    {
        private string label;
        private string text;
        private Image? icon;

        public string Label
        {
            get { return label; }
        }

        public string Text
        {
            get { return text; }
        }

        public Image? Icon
        {
            get { return icon; }
        }

        public ToolTipContext(
            string label,
            string text,
            IntPtr icon)
        {
            this.label = label;
            this.text = text;

            // A zero handle means the row has no icon; any other value is turned into a GDI+
            // bitmap with Image.FromHbitmap.
            if (icon == IntPtr.Zero)
                this.icon = null;
            else
                this.icon = Image.FromHbitmap(icon);
        }

        public ToolTipContext(
            string label,
            string text,
            Image? image)
        {
            this.label = label;
            this.text = text;
            icon = image;
        }
    }

    private string? toolTipTitle;
    private string? toolTipText;
    private Image? toolTipImage;

    /// <summary>
    /// Owned by the form: SetToolTip clears this list and copies the caller's entries into it, so
    /// the caller's list object is never kept.
    /// </summary>
    private List<ToolTipContext> toolTipContext;

    private bool imageBorder;

    private int autoPopDelay;
    private int reshowDelay;
    private int initialDelay;

    /// <summary>
    /// Horizontal padding in pixels, shared by CalcSize and OnPaint so that measured and drawn
    /// positions agree.
    /// </summary>
    private static int xOffset = 8;

    /// <summary>
    /// Vertical padding in pixels; row spacing is yOffset - 1, which is 3 px.
    /// </summary>
    private static int yOffset = 4;

    /// <summary>
    /// Set by CalcSize to the widest "label:" plus icon width + 2; OnPaint starts every row's text
    /// at imageWidth + contextWidth so the texts line up in one column.
    /// </summary>
    private int contextWidth;       // Breite des Bereichs
    /// <summary>
    /// Title text height, plus yOffset + 3 when anything follows the title; OnPaint uses it as the
    /// y of the body text.
    /// </summary>
    private int titleHeight;        // Höhe des Bereichs ohne Body

    /// <summary>
    /// Body text height, plus 2 * yOffset when rows or an image follow; OnPaint adds it to reach
    /// the rows.
    /// </summary>
    private int textHeight;

    private Size toolTipSize;

    /// <summary>
    /// Screen rectangle of the hovered area; Show refuses to appear while the mouse is outside it.
    /// </summary>
    private Rectangle toolTipBound;

    /// <summary>
    /// True only between the SetWindowPos call in Show and the next Hide; it keeps Show from
    /// re-showing and re-arming the hide timer.
    /// </summary>
    private bool visible;
    private bool active;

    /// <summary>
    /// timerShow fires the hide after AutoPopDelay; timerReShow fires Show, first after
    /// initialDelay and after reshowDelay on later runs.
    /// </summary>
    private System.Windows.Forms.Timer? timerShow;
    private System.Windows.Forms.Timer? timerReShow;

    private static FormToolTip? toolTip;

    private IContainer? components = null;

    /// <summary>
    /// Lazily created shared instance; FormToolTip_FormClosed resets the static field, so the next
    /// access after a close builds a new form.
    /// </summary>
    public static FormToolTip ToolTip
    {
        get
        {
            if (toolTip == null)
                toolTip = new FormToolTip();

            return toolTip;
        }
    }

    public FormToolTip()
    {
        // With UserPaint and AllPaintingInWmPaint, OnPaint draws the whole surface and no separate
        // background erase runs.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        InitializeComponent();
        Initialize();
    }

    private void Initialize()
    {
        Location = Point.Empty;

        toolTipTitle = "";
        toolTipText = "";
        toolTipImage = null;

        toolTipContext = new List<ToolTipContext>();

        titleHeight = 0;
        contextWidth = 0;

        imageBorder = false;

        timerShow = null;
        timerReShow = null;

        // Delays in milliseconds: 5 s visible, 5 s between reshows, 0.9 s before the first show.
        autoPopDelay = 5000;
        reshowDelay = 5000;
        initialDelay = 900;

        visible = false;
    }

    /// <summary>
    /// Assigning here neither disposes the old image nor resizes the window; the next SetToolTip
    /// disposes whatever image is held at that moment.
    /// </summary>
    public Image? ToolTipImage
    {
        get { return toolTipImage; }

        set
        {
            if (toolTipImage != value)
                toolTipImage = value;
        }
    }

    public string? ToolTipText
    {
        get { return toolTipText; }

        set
        {
            if (toolTipText != value)
                toolTipText = value;
        }
    }

    /// <summary>
    /// When active is false only the flag is stored: the old content, size and position stay, and
    /// Show will not display the window. When true, content is replaced, size and position are
    /// recomputed, and the show cycle is restarted.
    /// </summary>
    public void SetToolTip(
        Rectangle bounds,
        Point screenPosition,
        string title,
        string text,
        IntPtr imageHandler,
        List<ToolTipContext>? toolTipContext,
        bool active)
    {
        var location = screenPosition;
        var screen = Screen.GetBounds(location);

        // The popup opens 1 px right of and 20 px below the cursor.
        location.X += 1;
        location.Y += 20;

        this.active = active;

        if (active)
        {
            toolTipBound = bounds;

            if (toolTipTitle != title)
                toolTipTitle = title;

            if (toolTipText != text)
                toolTipText = text;

            // The held image is disposed before being replaced, whether it came from an earlier
            // call or from ToolTipImage.
            if (toolTipImage != null)
            {
                toolTipImage.Dispose();
                toolTipImage = null;
            }

            if (imageHandler != IntPtr.Zero)
            {
                toolTipImage = Image.FromHbitmap(imageHandler);
            }

            // This is the field, emptied before the parameter's entries are copied in; a null
            // parameter leaves the tooltip without rows.
            this.toolTipContext.Clear();

            if (toolTipContext != null)
            {
                foreach (var context in toolTipContext)
                {
                    this.toolTipContext.Add(context);
                }
            }

            // Besides returning the size, CalcSize refreshes the layout fields that OnPaint reads.
            toolTipSize = CalcSize();

            if (toolTipSize != Size)
            {
                // When the size changes, the window is clipped to a rounded rectangle with 2 px
                // corners. The GDI handle is deleted once Region.FromHrgn has built the Region
                // from it. CS_DROPSHADOW is then added to the window class style.
                var hrgn = API.CreateRoundRectRgn(0, 0, toolTipSize.Width, toolTipSize.Height, 2, 2);
                if (hrgn != IntPtr.Zero)
                {
                    Region = Region.FromHrgn(hrgn);
                    API.DeleteObject(hrgn);
                }

                API.SetClassLong(Handle,
                    API.GCL_STYLE,
                    API.GetClassLong(Handle,
                        API.GCL_STYLE)
                    | API.CS_DROPSHADOW);
            }
            else
            {
                BackColor = SystemColors.Info;
            }

            Size = toolTipSize;

            // Horizontal clamp. Example: screen right 1920, width 300, cursor x 1800 gives x 1801;
            // 1801 + 300 + 1 > 1920, so x becomes 1618.
            if (screen.Right < location.X + Width + 1)
                location.X = screen.Right - Width - 2;

            // If it doesn't fit below, the window is flipped above the cursor. Example: cursor y
            // 1050, height 60, bottom 1080 gives y 1070; 1070 + 60 + 20 > 1080, so y becomes 990
            // and the window ends at the cursor line.
            if (screen.Bottom < location.Y + Height + 20)
                location.Y = (location.Y - Height - 20);

            Location = location;

            // Dropping the reshow timer makes InitTimerShowRepititive build a new one, so the
            // first show waits initialDelay rather than reshowDelay.
            DestroyTimerReShow();

            // The cycle is only armed when there is something to draw; an empty tooltip never
            // appears.
            if (toolTipTitle!.Length > 0 ||
                toolTipText!.Length > 0 ||
                toolTipImage != null ||
                this.toolTipContext.Count > 0)
            {
                InitTimerShowRepititive();
            }
        }
    }

    public void SetToolTip(
        Control control,
        Point screenPosition,
        string title,
        string text,
        IntPtr imageHandler,
        List<ToolTipContext>? toolTipContext,
        bool active
        )
    {
        // Converts the control's position to screen coordinates through its parent, so the control
        // must have a parent.
        var bounds = new Rectangle(
            control.Parent.PointToScreen(control.Location), control.Size);
        SetToolTip(bounds, screenPosition, title, text, imageHandler, toolTipContext, active);
    }

    public void SetToolTip(
        Rectangle bounds,
        Point screenPosition,
        string text,
        bool active)
    {
        // Text-only form: no title, image or rows.
        SetToolTip(bounds, screenPosition, "", text, IntPtr.Zero, null, active);
    }

    public void SetToolTip(
        Control control,
        Point screenPosition,
        string text,
        bool active)
    {
        var bounds = new Rectangle(
            control.Parent.PointToScreen(control.Location), control.Size);
        SetToolTip(bounds, screenPosition, "", text, IntPtr.Zero, null, active);
    }

    public void Show()
    {
        if (!toolTipBound.Contains(MousePosition))
            return;

        if (!visible && active)
        {
            // Shown through SetWindowPos as top-most without moving, resizing or activating, so
            // focus stays with the current window.
            API.SetWindowPos(Handle,
                API.HWND.TOPMOST,
                Left,
                Top,
                Width,
                Height,
                API.SWP.SHOWWINDOW |
                API.SWP.NOMOVE |
                API.SWP.NOSIZE |
                API.SWP.NOACTIVATE);

            InitTimerHideAfterPeriod(AutoPopDelay);

            visible = true;
        }
    }

    /// <summary>
    /// Hides the window if it is shown and always stops both timers without disposing them, so the
    /// cycle halts until something re-arms it.
    /// </summary>
    public void Hide()
    {
        if (visible)
        {
            API.SetWindowPos(Handle,
                IntPtr.Zero,
                0,
                0,
                0,
                0,
                API.SWP.HIDEWINDOW |
                API.SWP.NOMOVE |
                API.SWP.NOSIZE |
                API.SWP.NOZORDER |
                API.SWP.NOACTIVATE);

            visible = false;
        }

        if (timerShow != null)
            timerShow.Stop();

        if (timerReShow != null)
            timerReShow.Stop();
    }

    public int ToolTipContextCount
    {
        get { return toolTipContext.Count; }
    }

    private void AddContext(
        string label,
        string text,
        IntPtr icon)
    {
        toolTipContext.Add(new ToolTipContext(label, text, icon));
    }

    private void ClearContext()
    {
        if (toolTipContext.Count > 0)
            toolTipContext.Clear();
    }

    /// <summary>
    /// Read when the hide timer is armed in Show; a change affects only later shows.
    /// </summary>
    public int AutoPopDelay
    {
        get { return autoPopDelay; }
        set { autoPopDelay = value; }
    }

    public int ReshowDelay
    {
        get { return reshowDelay; }
        set { reshowDelay = value; }
    }

    /// <summary>
    /// Read only when the reshow timer is created, which is the first arming after construction or
    /// DestroyTimerReShow.
    /// </summary>
    public int InitialDelay
    {
        get { return initialDelay; }
        set { initialDelay = value; }
    }

    /// <summary>
    /// Width is the widest of: context column (label column + widest text + 2 * xOffset) plus image
    /// width (+3 beside title or text), title + xOffset, and text + xOffset. Height stacks title,
    /// text and the taller of rows and image. 2 * xOffset by 2 * yOffset padding is added last.
    /// </summary>
    private Size CalcSize()
    {
        var proposedSize = new Size(2 * xOffset, 2 * yOffset);
        var size = new Size(0, 0);

        var itemSizeWidth = 0;
        var itemSizeHeight = 0;
        contextWidth = 0;
        titleHeight = 0;
        textHeight = 0;

        if (toolTipContext.Count > 0)
        {
            foreach (var context in toolTipContext)
            {
                if (context.Icon != null)
                {
                    itemSizeWidth = context.Icon.Width + 2;
                }
                else
                {
                    itemSizeWidth = 0;
                }

                size = TextRenderer.MeasureText(context.Label + ":", Fonts.DefaultFont);

                if (size.Width + itemSizeWidth > contextWidth)
                    contextWidth = size.Width + itemSizeWidth;

                // Each row adds its label height plus 3 px, the same step OnPaint advances per
                // row.
                itemSizeHeight += (size.Height + yOffset - 1);
            }

            // The last row's trailing gap is trimmed by 2 px. Example: two 15 px rows give 2 * 18
            // - 2 = 34.
            if (toolTipContext.Count > 0)
                itemSizeHeight -= yOffset - 2;

            itemSizeWidth = 0;
            foreach (var context in toolTipContext)
            {
                size = TextRenderer.MeasureText(context.Text, Fonts.DefaultFont);

                if (size.Width > itemSizeWidth)
                    itemSizeWidth = size.Width;
            }

            itemSizeWidth += contextWidth + 2 * xOffset;
            size = new Size(0, 0);
        }

        if (toolTipImage != null)
        {
            itemSizeWidth += toolTipImage.Width;

            // The image sits beside the rows, so only the taller of the two counts.
            if (itemSizeHeight < toolTipImage.Height)
                itemSizeHeight = toolTipImage.Height;

            if (toolTipTitle!.Length > 0 || toolTipText!.Length > 0)
            {
                itemSizeWidth += 3;
            }
        }

        if (toolTipTitle!.Length > 0)
        {
            size = TextRenderer.MeasureText(toolTipTitle, Fonts.ActiveFontTitle);
            titleHeight = size.Height;

            if (size.Width + xOffset > itemSizeWidth)
                itemSizeWidth = size.Width + xOffset;

            // The 7 px title gap is added only when text, rows or an image follow.
            if (itemSizeHeight > 0 || toolTipText!.Length > 0)
                titleHeight += (yOffset + 3);
        }

        if (toolTipText!.Length > 0)
        {
            size = TextRenderer.MeasureText(toolTipText, Fonts.DefaultFont);
            textHeight = size.Height;

            if (size.Width + xOffset > itemSizeWidth)
                itemSizeWidth = size.Width + xOffset;

            if (itemSizeHeight > 0)
                textHeight += 2 * yOffset;
        }

        // Example: title only, measured 80x16: width 88, height 16, plus padding gives 104x24.
        size = new Size(itemSizeWidth, itemSizeHeight + titleHeight + textHeight);

        return size + proposedSize;
    }

    public bool ImageBorder
    {
        get { return imageBorder; }
        set { imageBorder = value; }
    }

    // Timer zum Ausblenden
    internal void InitTimerHideAfterPeriod(int interval)
    {
        // Created once and then reused; setting Enabled already starts it, and Start after the
        // Interval change restarts the count.
        if (timerShow == null)
        {
            timerShow = new System.Windows.Forms.Timer();
            timerShow.Enabled = true;
            timerShow.Tick += new EventHandler(toolTipTimerHideAfterPeriod_Tick);
        }

        timerShow.Interval = interval;
        timerShow.Start();
    }

    /// <summary>
    /// Chains the cycle: after hiding, the reshow timer is armed, so the tooltip reappears while
    /// the mouse stays inside toolTipBound.
    /// </summary>
    private void toolTipTimerHideAfterPeriod_Tick(object? sender, EventArgs e)
    {
        Hide();
        InitTimerShowRepititive();
    }

    // Timer zum wiederholten Anzeigen
    internal void InitTimerShowRepititive()
    {
        // A new timer waits initialDelay; a reused one waits reshowDelay.
        if (timerReShow == null)
        {
            timerReShow = new System.Windows.Forms.Timer();
            timerReShow.Enabled = true;
            timerReShow.Tick += new EventHandler(timerShowRepititve_Tick);
            timerReShow.Interval = initialDelay;
        }
        else
        {
            timerReShow.Interval = reshowDelay;
        }

        timerReShow.Start();
    }

    /// <summary>
    /// One-shot: stops after calling Show, which may have done nothing if the mouse has left the
    /// bounds, ending the cycle.
    /// </summary>
    private void timerShowRepititve_Tick(object? sender, EventArgs e)
    {
        Show();
        timerReShow!.Stop();
    }

    public void DestroyTimerReShow()
    {
        if (timerReShow != null)
        {
            timerReShow.Stop();
            timerReShow.Dispose();
            timerReShow = null;
        }
    }

    public bool IsVisible
    {
        get { return visible; }
    }

    /// <summary>
    /// Paints a vertical white gradient in a rounded border, then the title at (xOffset, yOffset),
    /// the body text below it, the image, and the rows to the right of the image. titleY is the
    /// running y position.
    /// </summary>
    protected override void OnPaint(
        PaintEventArgs e)
    {
        var imageWidth = 0;
        var titleY = yOffset;
        var x1 = 0;

        var itemSize = new Size(yOffset, 2);

        var rectBorder = new Rectangle(0, 0, Width - 2, Height - 2);

        var foreColor = Colors.DisabledTextColor;

        using (var linBrush = Brushes.ToolTipBrush(
            rectBorder,
            Color.White,
            Colors.TransparencyButton,
            LinearGradientMode.Vertical))
        {
            Draw.RoundFilledRect(e.Graphics, foreColor, linBrush, rectBorder, 2);
        }
        using (var brush = new SolidBrush(foreColor))
        {
            if (toolTipTitle!.Length > 0)
            {
                using (var stringFormat = new StringFormat())
                {
                    stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
                    stringFormat.FormatFlags = StringFormatFlags.NoWrap;
                    e.Graphics.DrawString(
                        toolTipTitle,
                        Fonts.ActiveFontTitle,
                        brush,
                        xOffset,
                        yOffset,
                        stringFormat);
                }

                titleY = titleHeight;
            }

            if (toolTipText!.Length > 0)
            {
                using (var stringFormat = new StringFormat())
                {
                    stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
                    e.Graphics.DrawString(
                        toolTipText,
                        Fonts.DefaultFont,
                        brush,
                        xOffset,
                        titleY,
                        stringFormat);
                }

                titleY += textHeight;
            }

            if (toolTipImage != null)
            {
                if (toolTipTitle!.Length > 0 || toolTipText!.Length > 0)
                {
                    e.Graphics.DrawImageUnscaled(toolTipImage, xOffset + 3, titleY);
                    // imageWidth becomes the x where rows start. Example: a 32 px image beside
                    // title or text gives 32 + 24 + 3 = 59.
                    imageWidth = toolTipImage.Width + 3 * xOffset + 3;
                    x1 = xOffset + 3;
                }
                else
                {
                    e.Graphics.DrawImageUnscaled(toolTipImage, xOffset, titleY);
                    imageWidth = toolTipImage.Width + 3 * xOffset;
                    x1 = xOffset;
                }

                if (imageBorder)
                {
                    using (var pen = new Pen(ForeColor))
                    {
                        e.Graphics.DrawRectangle(pen, x1, titleY, toolTipImage.Width, toolTipImage.Height);
                    }
                }
            }
            else
            {
                // Without an image, rows start at the left padding.
                imageWidth = xOffset;
            }

            if (toolTipContext.Count > 0)
            {
                using (var stringFormat = new StringFormat())
                {
                    stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
                    stringFormat.FormatFlags = StringFormatFlags.NoWrap;

                    // The row step uses the height of a sample string in the default font,
                    // matching the per-row height CalcSize measured.
                    itemSize = TextRenderer.MeasureText("ABC", Fonts.DefaultFont);

                    foreach (var context in toolTipContext)
                    {
                        if (context.Icon != null)
                        {
                            e.Graphics.DrawImageUnscaled(context.Icon, imageWidth, titleY);
                            // The label moves right by the icon width + 3, while the text column
                            // stays at imageWidth + contextWidth for every row.
                            x1 = context.Icon.Width + 3;
                        }
                        else
                        {
                            x1 = 0;
                        }

                        if (context.Label.Length > 0)
                        {
                            e.Graphics.DrawString(
                                context.Label + ":", Fonts.DefaultFont,
                                brush, imageWidth + x1, titleY, stringFormat);
                        }

                        e.Graphics.DrawString(
                            context.Text, Fonts.DefaultFont,
                            brush, imageWidth + contextWidth, titleY, stringFormat);

                        titleY += itemSize.Height + yOffset - 1;
                    }
                }
            }
        }

        base.OnPaint(e);
    }

    /// <summary>
    /// Releases the held image, the context rows and both timers, and clears the shared instance so
    /// ToolTip creates a new form next time.
    /// </summary>
    private void FormToolTip_FormClosed(object? sender, FormClosedEventArgs e)
    {
        if (toolTipImage != null)
            toolTipImage.Dispose();

        ClearContext();

        if (timerShow != null)
        {
            timerShow.Stop();
            timerShow.Dispose();
        }

        if (timerReShow != null)
        {
            timerReShow.Stop();
            timerReShow.Dispose();
        }

        if (toolTip != null)
            toolTip = null;
    }

    protected override void Dispose(
        bool disposing)
    {
        if (disposing && (components != null))
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Borderless form with the tooltip accessible role, hidden from the taskbar, with the close
    /// handler wired up.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(FormToolTip));
        SuspendLayout();
        //
        // FormToolTip
        //
        AccessibleRole = AccessibleRole.ToolTip;
        AutoValidate = AutoValidate.Disable;
        BackColor = SystemColors.Control;
        CausesValidation = false;
        resources.ApplyResources(this, "$this");
        FormBorderStyle = FormBorderStyle.None;
        Name = "FormToolTip";
        ShowIcon = false;
        ShowInTaskbar = false;
        FormClosed += FormToolTip_FormClosed;
        ResumeLayout(false);
    }
}
