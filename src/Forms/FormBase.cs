/*
 * A base window for the application's forms that adds native placement, parenting, opacity and
 * clipping on top of Form, and stores each form's size, position and window state under its Name.
 * UpdateWindowRect and the BorderRect setter both end in UpdateBorderRect. It builds the window
 * region from ControlPath and from the part of the window inside borderRect, and hides the form
 * when nothing of it is left. The first Shown or visible change translates the form and runs
 * LoadUIConfig, and closing runs SaveUIConfig. OnIdle is driven by the static IdleHandler.Idle
 * event, which the constructor subscribes to and Dispose unsubscribes from.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using CutilDotNet.Translation;
using CutilDotNet.Util;
using System.Diagnostics;

namespace utilUIDotNet.Forms
{
	/// <summary>
	/// Summary description for FormBase.
	/// </summary>
	[DesignerCategory("Code")]
	public class FormBase : System.Windows.Forms.Form
	{
		/// <summary>
		/// Invoked by both Callback overloads; exceptions thrown by its handlers are caught there
		/// and passed to ExceptionHandler.
		/// </summary>
		public DotNetCallbackEventHandler CallbackEvent;
        // Members

        bool hideOnClose;
        /// <summary>
        /// The position last passed to UpdateWindowRect, in the parent's client coordinates;
        /// UpdateBorderRect uses it as the window's origin when clipping against borderRect.
        /// </summary>
        Point relLocation;
		/// <summary>
		/// Rectangle.Empty means no clipping by a border rectangle.
		/// </summary>
		Rectangle borderRect;
		/// <summary>
		/// Set only when UpdateBorderRect hides a fully clipped window, so ShowUnclipped re-shows
		/// only windows that the clipping hid, not windows hidden by other code.
		/// </summary>
		bool hiddenByBorderRect;
		/// <summary>
		/// Makes translation and the config load happen once, on whichever of Shown or the first
		/// visible change comes first.
		/// </summary>
		bool isTranslated;
        ConfigState formState;
        /// <summary>
        /// The handle last applied by SetParent; OnFormClosing falls back to it when moving focus
        /// away.
        /// </summary>
        IntPtr parentHandle;
        /// <summary>
        /// Becomes true the first time Opacity is set below 1 and is never reset; from then on a
        /// value of 1 is stored as 0.99999.
        /// </summary>
        bool hasTransparency;
        private System.ComponentModel.IContainer components;

        protected IntPtr GetCurrentProcessMainWindowHandle { get { return Process.GetCurrentProcess().MainWindowHandle; } }

        // Properties
        /// <summary>
		/// Zugriff auf das Handle des Fensters.
		/// </summary>
		public new IntPtr Handle
		{
			get
			{
				// Reading base.Handle can create the native window, which may change Size; the
				// size read beforehand is put back so that getting the handle leaves the size as
				// it was.
				Size tempSize = this.Size;
				IntPtr handle = base.Handle;
				if (this.Size != tempSize)
					this.Size = tempSize; // FORMS HACK!!!
				return handle;
			}
		}

		/// <summary>
		/// Gibt an, ob das Fenster versteckt werden soll, statt geschlossen zu werden.
		/// </summary>
		public bool HideOnClose
		{
			get { return this.hideOnClose; }
            set { this.hideOnClose = value; }
        }

        /// <summary>
        /// Bestimmt das BorderRect des Fensters in Pixeln.
        /// </summary>
        public Rectangle BorderRect
        {
            get
            {
                return this.borderRect;
            }
            set
            {
                // Only a changed rectangle recomputes the region.
                if (!this.borderRect.Equals(value))
                {
                    this.borderRect = value;
                    this.UpdateBorderRect();
                }
            }
        }

        [Description("Merke Position, Größe,... in config.val")]
        [Category("Behavior")]
        [DefaultValue(ConfigState.None)]
        public ConfigState FormState
        {
            get { return this.formState; }
            set
            {
                this.formState = value;
            }
        }

        /// <summary>
        /// Relative Location to it's Parents Client
        /// </summary>
        protected Point RelLocation { 
            get { return this.relLocation; } 
        }

        /// <summary>
        /// Gets or Sets the opacity of the window
        /// </summary>
        public new Double Opacity
        {
            get
            {
                return base.Opacity;
            }

            set
            {
                if (base.Opacity != value)
                {
                    if (value < 1)
                        this.hasTransparency = true;

                    // Once any transparency has been used, 1 becomes 0.99999 so the window never
                    // returns to fully opaque.
                    if (this.hasTransparency && value == 1)
                        // in our window, we don't like opaque windows
                        // see http://groups.google.com/group/microsoft.public.dotnet.framework.windowsforms/browse_thread/thread/aef18bf8abd55d85
                        // for an explanation
                        value = 0.99999;

                    base.Opacity = value;
                    // The alpha byte is value * 255 truncated, e.g. 0.5 gives 127 and 0.99999
                    // gives 254 (254.997 truncated).
                    API.SetLayeredWindowAttributes(this.Handle, 0, (byte)(value * 255), 0x2 /* LWA_ALPHA */);
                }
            }
        }

        // Konstruktor
        public FormBase()
		{
            Font = utilUI.Fonts.DefaultFont;
            // Initializing Members
            this.borderRect = Rectangle.Empty;
			this.isTranslated = false;
            InitializeComponent();

            IdleHandler.Idle += new IdleHandler.IdleEventHandler(IdleHandler_Idle);

            this.hideOnClose = true;
            this.formState = ConfigState.None;
            this.parentHandle = IntPtr.Zero;

            // Initializing variables
            relLocation = this.Location;

            // The icon is replaced only when one is returned; otherwise the form keeps its default
            // icon.
            Icon eliteIcon = ELITEAPI.GetEliteIcon();
            if (eliteIcon != null)
            {
                Icon = eliteIcon;
                ShowIcon = true;
            }
        }

        // privates

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A new delegate for the same target and method compares equal, so this removes
                // the constructor's subscription and the static event stops calling OnIdle on a
                // disposed form.
                IdleHandler.Idle -= new IdleHandler.IdleEventHandler(IdleHandler_Idle);
            }
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or Sets the Location within the current Screen
        /// </summary>
        public Point ScreenLocation
        {
            get
            {
                // The offset from the origin of the screen holding Location; a form at (2000, 100)
                // on a screen starting at (1920, 0) gives (80, 100).
                Point screen = Screen.GetBounds(Location).Location;
                return new Point(Location.X - screen.X, Location.Y - screen.Y);
            }
            set
            {
                this.Location = new Point(value.X, value.Y);
                // simply setting the location is buggy!
                Refresh();
            }
        }

        /// <summary>
        /// Gets or Sets the location relative to the Desktop
        /// </summary>
        public Point DesktopLocation
        {
            get { return Location; }
            set
            {
                // The first move may not land exactly on the target; the window's actual Location
                // is read back and the difference is applied in a second move. Targeting (100,
                // 100) and landing at (104, 123) gives deltas (-4, -23) and a second move to (96,
                // 77). The last argument 0 asks MoveWindow not to repaint.
                API.MoveWindow(this.Handle, value.X, value.Y, this.Width, this.Height, 0);

                Point startPos = Location;
                int xdelta = value.X - startPos.X;
                int ydelta = value.Y - startPos.Y;

                API.MoveWindow(this.Handle, value.X + xdelta, value.Y + ydelta, this.Width, this.Height, 0);
            }
        }


        /// <summary>
        /// Method to speed up WindowRect Updates.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public virtual void UpdateWindowRect(int x, int y, int width, int height)
        {
            // SWP_NOOWNERZORDER | SWP_NOCOPYBITS | SWP_NOACTIVATE | SWP_NOZORDER | SWP_NOSIZE
            uint flags = 0x315;

            // The size is applied through ClientSize, which is why SetWindowPos below is called
            // with SWP_NOSIZE and a 0 by 0 size.
            if (ClientSize.Width != width || ClientSize.Height != height)
                ClientSize = new Size(width, height);

            // When the position is unchanged, SWP_NOMOVE is added so SetWindowPos changes neither
            // size nor position and only applies the remaining flags.
            if (relLocation.X != x || relLocation.Y != y)
            {
                relLocation.X = x;
                relLocation.Y = y;
            }
            else
                flags |= 0x2; // SWP_NOMOVE

            API.SetWindowPos(this.Handle, IntPtr.Zero, x, y, 0, 0, flags);
            // A new position changes how the window lies against borderRect, so the region is
            // rebuilt after every call.
            UpdateBorderRect();
        }
        #region "Thread Handling and delegates

        /// <summary>
        /// Forwards the process-wide idle event to the overridable OnIdle.
        /// </summary>
        void IdleHandler_Idle()
		{
		    OnIdle();
		}

		/// <summary>
		/// Die Methode wird aufgerufen, wenn die Anwendung nichts zu tun hat
		/// </summary>
		protected virtual void OnIdle()
		{
		
		}
		#endregion

		
		
        /// <summary>
        /// Bestimmt die Kontrollregion der Controls.
        /// Diese Methode ist virtual und kann entsprechend überschrieben werden.
        /// </summary>
        /// <param name="path">On Success the Graphicspath holds the path</param>
        protected virtual void ControlPath(ref GraphicsPath path)
        {

        }
        /// <summary>
        /// Updates the observed BorderRect.
        /// </summary>
        private void UpdateBorderRect()
        {
            // The window's rectangle in parent-client coordinates, built from relLocation rather
            // than Location.
            Rectangle dependency = new Rectangle(this.relLocation, this.Size);
            GraphicsPath path = new GraphicsPath();

            // Subclasses may add figures to the path to give the form its own shape.
            this.ControlPath(ref path);
            // With no custom shape, and either no borderRect or the window fully inside it, any
            // region is dropped and a window hidden by earlier clipping is shown again.
            if (path.PointCount <= 0 && (this.borderRect.Equals(Rectangle.Empty) || this.borderRect.Contains(dependency)))
            {
                if (this.Region != null)
                {
                    this.Region = null;
                    Refresh();
                }
                this.ShowUnclipped();

                path.Dispose();

                return;
            }

            // Converts the part of the window inside borderRect into window coordinates. With
            // borderRect (0,0,300,200), relLocation (250,150) and size 100x100, the origin stays
            // (0,0). The right edge 300 is less than 350, so the width drops to 50. The bottom
            // edge 200 is less than 250, so the height drops to 50. The region becomes
            // (0,0,50,50).
            if (!this.borderRect.Equals(Rectangle.Empty) && !this.borderRect.Contains(dependency))
            {
                dependency.Location = Point.Empty;
                // A border edge to the right of the window's left edge moves the visible part's
                // origin, e.g. borderRect.X 100 with relLocation.X 40 gives X 60, and the width
                // then shrinks by those 60.
                if (this.borderRect.X > this.relLocation.X)
                    dependency.X = this.borderRect.X - this.relLocation.X;
                if (this.borderRect.Y > this.relLocation.Y)
                    dependency.Y = this.borderRect.Y - this.relLocation.Y;

                if (!dependency.Location.IsEmpty)
                {
                    dependency.Width -= dependency.X;
                    dependency.Height -= dependency.Y;
                }

                if (this.borderRect.Right < this.relLocation.X + this.Width)
                    dependency.Width -= (this.relLocation.X + this.Width) - this.borderRect.Right;
                if (this.borderRect.Bottom < this.relLocation.Y + this.Height)
                    dependency.Height -= (this.relLocation.Y + this.Height) - this.borderRect.Bottom;

                // A window lying entirely outside borderRect ends with a negative size, which is
                // clamped to 0 so that the hide branch below is taken.
                if (dependency.Width < 0)
                    dependency.Width = 0;
                if (dependency.Height < 0)
                    dependency.Height = 0;

                path.AddRectangle(dependency);
                path.CloseFigure();
            }

            // When a custom path exists and the window is inside borderRect, the region comes from
            // ControlPath alone and the full window size in dependency keeps it visible.
            path.CloseAllFigures();
            this.Region = new Region(path);
            path.Dispose();
            // A fully clipped window is hidden rather than given an empty region, and shown again
            // once it is back inside.
            if (dependency.Width == 0 || dependency.Height == 0)
            {
                this.Visible = false;
                this.hiddenByBorderRect = true;
            }
            else
            {
                // Update paints the newly clipped window at once instead of waiting for the next
                // paint message.
                this.ShowUnclipped();
                Update();
            }
        }

        /// <summary>
        /// Makes the window visible only if UpdateBorderRect hid it, and clears the flag so this
        /// happens once.
        /// </summary>
        private void ShowUnclipped()
        {
            if (this.hiddenByBorderRect)
            {
                this.hiddenByBorderRect = false;
                this.Visible = true;
            }
        }
        
        private void FormBase_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Cancelling the close keeps the form and its contents for the next Show; the exit of
            // the application or of Windows closes it. The settings are saved in both cases.
            if (this.hideOnClose && e.CloseReason != CloseReason.ApplicationExitCall && e.CloseReason != CloseReason.WindowsShutDown)
            {
                e.Cancel = true;
                Hide();
            }

            SaveUIConfig();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Focus moves to the native parent first, then to the handle stored by SetParent, then
            // to the process main window, before the closing event runs.
            IntPtr parent = API.GetParent(this.Handle);
            if (parent != IntPtr.Zero)
                API.SetFocus(parent);
            else if (this.parentHandle != IntPtr.Zero)
                API.SetFocus(this.parentHandle);
            else
                API.SetFocus(GetCurrentProcessMainWindowHandle);

            base.OnFormClosing(e);
        }

        public void SetParent(IntPtr handle)
        {
            // Reparenting to the current handle does nothing.
            if (handle == this.parentHandle)
                return;

            // A translucent window is not reparented at all on OS versions up to 6.1; parentHandle
            // is also left unchanged. For example, 6.1 skips, while 6.2 and 10.0 carry on.
            if (this.Opacity < 1 && Environment.OSVersion.Version.Major <= 6)
                if (Environment.OSVersion.Version.Minor < 2)
                {
                    // ugly bugfix - http://support.microsoft.com/?scid=kb%3Ben-us%3B925764&x=9&y=17
                    // Windows 7 Fixes
                    // not this time - force no changes
                    return;
                }

            this.parentHandle = handle;
            API.SetParent(this.Handle, handle);

            // ugly bugfix 2 - the window won't show it's content without updated opacity
            if (this.Opacity < 1)
            {
                // The opacity is switched to another value and back so the window shows its
                // content after reparenting. 0.5 would map to itself under 1 - x, so it goes to
                // 0.4 instead; 0.8 goes to 0.2 and back to 0.8. These assignments use base.Opacity
                // and skip the override's SetLayeredWindowAttributes call.
                Double opacity = this.Opacity;

                if (base.Opacity == 0.5)
                    base.Opacity -= 0.1;
                else
                    base.Opacity = 1 - base.Opacity;
                
                base.Opacity = opacity;
            }
        }

        public IntPtr ParentHandle { get { return this.parentHandle; } }
		#region "Config"
        protected virtual void LoadUIConfig()
        {
            // Nothing is loaded when FormState is None; the config category is named after the
            // form's Name.
            if (this.formState != ConfigState.None)
            {
                using (utilUIDotNet.Config.UtConfig conCategory = new utilUIDotNet.Config.UtConfig(this.Name))
                {
                    int newValue = 0;
                    Size newSize = this.Size;
                    Point newLocation = this.DesktopLocation;
                    // Without a stored position, the working area under the mouse is used for the
                    // fit check.
                    Rectangle screen = Screen.GetWorkingArea(Control.MousePosition);

                    // All is tested by equality and every other flag bitwise, so All loads every
                    // item whatever bits it has.
                    bool isallconfig = this.formState == ConfigState.All;

                    if (isallconfig || (this.formState & ConfigState.Size) == ConfigState.Size)
                    {
                        conCategory.GetSize("size", ref newSize);
                    }

                    if (isallconfig || (this.formState & ConfigState.Position) == ConfigState.Position)
                    {
                        // A result of 0 makes the fit check use the working area of the screen
                        // holding the stored position.
                        if (conCategory.GetPoint("pos", ref newLocation) == 0)
                        {
                            screen = Screen.GetWorkingArea(newLocation);
                        }
                    }

                    // A window that does not fit is shrunk to the working area and centered. For a
                    // 1920x1040 working area at (0,0) and a size of 2000x800, the width becomes
                    // 1920 and the location (0, 120).
                    if (!screen.Contains(new Rectangle(newLocation, newSize)))
                    { // window doesn't fit in the visible working area
                        if (newSize.Width > screen.Width)
                            newSize.Width = screen.Width;
                        if (newSize.Height > screen.Height)
                            newSize.Height = screen.Height;

                        newLocation = new Point(screen.Left + (screen.Width - newSize.Width) / 2,
                             screen.Top + (screen.Height - newSize.Height) / 2);
                    }

                    if (this.Size != newSize)
                        this.Size = newSize;

                    // This goes through this class's DesktopLocation setter with its two-step
                    // move.
                    if (this.DesktopLocation != newLocation)
                        this.DesktopLocation = newLocation;

                    FormWindowState windowState = FormWindowState.Normal;

                    if (isallconfig || (this.formState & ConfigState.WindowState) == ConfigState.WindowState)
                    {
                        // check if windowState exists
                        if (conCategory.GetInt("windowState", ref newValue) == 0)
                        {
                            windowState = (FormWindowState)newValue;
                        }
                        else
                        {
                            bool bMinimized = false;
                            bool bMaximized = false;

                            // this is for compatibility to older config files
                            if (conCategory.GetBool("minimized", ref bMinimized) == 0 && bMinimized)
                            {
                                windowState = FormWindowState.Minimized;
                            }
                            if (conCategory.GetBool("maximized", ref bMaximized) == 0 && bMaximized)
                            {
                                windowState = FormWindowState.Maximized;
                            }
                        }

                        // Applied only when the WindowState flag is set; Normal is used when no
                        // key is found.
                        this.WindowState = windowState;
                    }
                }
            }
        }

        protected virtual void SaveUIConfig()
        {
            if (this.formState != ConfigState.None)
            {
                Size sizeNow = new Size(0, 0);
                Point locationNow = new Point(0, 0);

                using (utilUIDotNet.Config.UtConfig conCategory = new utilUIDotNet.Config.UtConfig(this.Name))
                {
                    // For a minimized or maximized form, RestoreBounds is saved, so the next load
                    // restores the normal placement.
                    if (this.WindowState == FormWindowState.Normal)
                    {
                        sizeNow = this.Size;
                        locationNow = this.DesktopLocation;
                    }
                    else
                    {
                        sizeNow = this.RestoreBounds.Size;
                        locationNow = this.RestoreBounds.Location;
                    }

                    bool isallconfig = this.formState == ConfigState.All;

                    if (isallconfig || (this.formState & ConfigState.Position) == ConfigState.Position)
                    {
                        conCategory.ChgPoint("pos", locationNow);
                    }

                    if (isallconfig || (this.formState & ConfigState.Size) == ConfigState.Size)
                    {
                        conCategory.ChgSize("size", sizeNow);
                    }

                    if (isallconfig || (this.formState & ConfigState.WindowState) == ConfigState.WindowState)
                    {
                        // Stored as an int, matching the cast that LoadUIConfig applies when
                        // reading it back.
                        conCategory.ChgInt("windowState", (int)this.WindowState);
                    }
                }
            }
        }
        #endregion

        private void FormBase_Shown(object sender, EventArgs e)
        {
            // The flag is set before translating and loading, so a visible change raised meanwhile
            // does not run them again.
            if (!this.isTranslated && !this.DesignMode)
            {
                this.isTranslated = true;
                TrtMsg.Translate(this);
                LoadUIConfig();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (this.Visible == true && this.isTranslated == false && !DesignMode)
            {
                this.isTranslated = true;
                TrtMsg.Translate(this);
                LoadUIConfig();
            }
            base.OnVisibleChanged(e);
        }




        public bool Callback(DotNetCallbackArgs args)
        {
            // Uses the form itself as the sender.
            return Callback(this, args);
        }

        /// <summary>
        /// Callback for Events.
        /// <para>
        /// Sorry - Correct Method parameter is object not DotNetCallbackArgs 
        /// </para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool Callback(object sender, DotNetCallbackArgs args)
        {
            if (this.CallbackEvent != null)
            {
                try
                {
                    // A throwing handler is wrapped in an ApplicationException naming the sender's
                    // type and the args text, and it does not propagate to the caller.
                    this.CallbackEvent(sender, args);
                }
                catch (Exception x)
                {
                    string sSender = "";
                    string sArgs = "";
                    if (sender != null)
                        sSender = sender.GetType().FullName;
                    if (args != null)
                        sArgs = args.ToString();
                    ExceptionHandler.Handle(new ApplicationException("Sender: " + sSender + " Args: " + sArgs, x));
                }
                
            }
            // The result is whatever Handled the handlers left in args, also when no handler is
            // attached.
            return args.Handled;
        }

        /// <summary>
        /// A manual start position leaves placement to the code, such as LoadUIConfig; Shown and
        /// FormClosing are wired to the translation, config and hide-on-close logic.
        /// </summary>
        private void InitializeComponent()
        {
			this.SuspendLayout();
			// 
			// FormBase
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.KeyPreview = true;
			this.Name = "FormBase";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "FormBase";
			this.Shown += new System.EventHandler(this.FormBase_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBase_FormClosing);
			this.ResumeLayout(false);

        }
    }
}
