using System;
using System.Drawing;
using System.Windows.Forms;
using CutilDotNet.Util;
using Framework.Controls;
using utilUI;
using utilUIDotNet.Controls;
using utilUIDotNet.Properties;

namespace utilUIDotNet.Forms
{
	public class FormSplash : FormBase
	{
		#region Constants

		/// <summary>
		/// Selects the layout in Init; the public SetBackground maps branch strings onto it.
		/// </summary>
		private enum BrancheType { AR, ME, B2C, GEO, VIEWER };
		#endregion Constants

		#region Members

		/// <summary>
		/// Scaled copy owned by this form: replaced and disposed by SetBackground, disposed in
		/// Dispose, and painted by PaintImage when not null.
		/// </summary>
		private Bitmap bitmap;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Factor applied by ScaleValue; starts at 1.0 and is overwritten by the constructor and by
		/// the public SetBackground.
		/// </summary>
		private double scaleFactor = 1.0;
		private ControlProgressBar controlProgressBar1;
		private ControlLabel controlLabelCopyright;

		#region Graphics

		/// <summary>
		/// Rounds half up for non-negative inputs: with factor 0.75, 5 becomes 3.75 + 0.5 = 4.25,
		/// truncated to 4.
		/// </summary>
		int ScaleValue(int value)
		{
			return (int)(value * scaleFactor + 0.5);
		}
		#endregion Graphics
		#endregion Members
		#region Constructors
		public FormSplash()
		{

			// UserPaint with AllPaintingInWmPaint leaves all drawing to the overrides below, and
			// double buffering draws each frame off screen before showing it.
			SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor |
				ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			InitializeComponent();
			// Read after InitializeComponent. SetBackground halves it before any image is scaled.
			scaleFactor = DpiScale.ScaleFactor;
			bitmap = null;

			// Centers the window using its designer size. SetBackground centers it again once the
			// image has fixed the final size.
			var P = Screen.PrimaryScreen.WorkingArea;
			Location = new Point(P.Left + (P.Width - Width) / 2, P.Top + (P.Height - Height) / 2);
		}

		private void LogWarning(string msg)
		{
			AppLogging.LogWarning("FormSplash." + msg);
		}
		#endregion Constructors
		#region Member Functions (utilities)

		#region Drawing functions

		/// <summary>
		/// Copies the bitmap pixel for pixel at the origin, with the same source and destination
		/// rectangle, so no further scaling occurs; with no bitmap it draws nothing.
		/// </summary>
		private void PaintImage(Graphics g)
		{

			if (bitmap != null)
			{
				var clip = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
				g.DrawImage(bitmap, clip, clip, GraphicsUnit.Pixel);
				g.Flush(System.Drawing.Drawing2D.FlushIntention.Flush);
			}
		}
        #endregion Drawing functions

        #endregion

        #region Member Functions
        #region Overrides

        protected override CreateParams CreateParams
        {
			get { return base.CreateParams; }
		}

		/// <summary>
		/// The image is painted as the background, and base.OnPaintBackground is not called, so the
		/// default background fill is never drawn.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			PaintImage(e.Graphics);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Clipping to the window region keeps drawing inside the opaque shape computed by
			// GetRegion.
			if (Region != null)
				e.Graphics.Clip = Region;
			base.OnPaint(e);
			PaintImage(e.Graphics);
		}

		/// <summary>
		/// base.OnMove is not called, so Move event handlers do not run. The handle is rebuilt and
		/// repainted after every move, once the move is done (Mono raises Move within it).
		/// </summary>
		protected override void OnMove(EventArgs e)
		{
			if (IsHandleCreated && !RecreatingHandle)
				BeginInvoke((Action)(() => { RecreateHandle(); Refresh(); }));
		}
        #endregion Overrides

        #region Graphics
        /// <summary>
        /// Builds the window shape row by row: each horizontal run of pixels whose alpha is at
        /// least LIMIT becomes a rectangle one pixel high, unioned into an initially empty region.
        /// For a row with alphas 0, 200, 210, 100, the run starts at x 1 and closes at x 3, giving
        /// a rectangle of width 2.
        /// </summary>
        private System.Drawing.Region GetRegion(System.Drawing.Bitmap _img)
        {
            var region = new Region();
            region.MakeEmpty();

            Rectangle scanLine = new Rectangle(0, 0, 0, 0);
            const byte LIMIT = 195;
            bool startScanLine = false;

            for (int yy = 0; yy < _img.Height; ++yy)
            {
                for (int xx = 0; xx < _img.Width; ++xx)
                {
                    Color pixel = _img.GetPixel(xx, yy);

                    // Verify if is not transparent
                    if (!startScanLine)
                    {
                        if (pixel.A >= LIMIT)
                        {
                            startScanLine = true;

                            // Update Top Left of line
                            scanLine.X = xx;
                            scanLine.Y = yy;
                            scanLine.Height = 1;
                        }
                    }
                    else if (pixel.A < LIMIT)
                    {
                        startScanLine = false;

                        // Update line width
                        scanLine.Width = xx - scanLine.X;

                        // Union this line with itself
                        region.Union(scanLine);
                    }
                }

                // Closes a run that reaches the right edge at the image width, so no run carries
                // over into the next row.
                if (startScanLine)
                {
                    startScanLine = false;

                    scanLine.Width = _img.Width - scanLine.X;
                    region.Union(scanLine);
                }
            }
            return region;
        }

        /// <summary>
        /// Replaces the current bitmap with a scaled copy of the argument; the argument itself is
        /// not kept, so the caller may dispose it afterward.
        /// </summary>
        private void SetBackground(System.Drawing.Bitmap bitmap)
        {
            if (this.bitmap != null) this.bitmap.Dispose();
            this.bitmap = GetScaledBitmap(bitmap);
            if (this.bitmap != null)
            {
                // The region sets both the visible shape and, through its bounding box, the window
                // size; the location is recomputed afterward because centering depends on that
                // final size.
                var region = GetRegion(this.bitmap);
                this.Region = region;
                using (var g = this.CreateGraphics())
                {
                    this.Size = region.GetBounds(g).Size.ToSize();
                }
                // new mechanism to calculate position even when main window will not be displayed to center
                var P = Screen.PrimaryScreen.WorkingArea;
                this.Location = new System.Drawing.Point(P.Left + (P.Width - Width) / 2, P.Top + (P.Height - Height) / 2);
            }
            // add drop shadow (CS_DROPSHADOW) to the window class
            API.SetClassLong(Handle, API.GCL_STYLE, API.GetClassLong(Handle, API.GCL_STYLE) | 0x00020000);
        }
        #endregion Graphics

        /// <summary>
        /// Creates a new bitmap sized by ScaleValue and draws the source stretched into it with
        /// high-quality bicubic interpolation; the caller owns the result. At factor 0.75 a 600 by
        /// 400 image becomes 450 by 300.
        /// </summary>
        private Bitmap GetScaledBitmap(Bitmap bitmap)
        {
            var scaledSize = new Size(ScaleValue(bitmap.Width), ScaleValue(bitmap.Height));
            var scaled = new Bitmap(scaledSize.Width, scaledSize.Height);
            using (var graphics = Graphics.FromImage(scaled))
            {
                // adjust for quality
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    
                graphics.DrawImage(bitmap,
                    new Rectangle(0, 0, scaledSize.Width, scaledSize.Height));
            }
            return scaled;
        }

        /// <summary>
        /// Sizes and places the progress bar and label in unscaled pixels, converted through
        /// DpiScale. Call it after SetBackground, so the window size is already final.
        /// </summary>
        private void Init(BrancheType branchType)
        {
            Size size = new Size(442, 22);
            size = DpiScale.ScaledSize(size);
            Point location = (Point)this.Size;
            // Every listed branch gets the same bar size in unscaled pixels; GEO only moves the
            // bar to a different point.
            if (branchType == BrancheType.AR || branchType == BrancheType.ME || branchType == BrancheType.B2C || branchType == BrancheType.VIEWER)
            {
                size = new Size(385,22);
                size = DpiScale.ScaledSize(size);
                location = (Point)DpiScale.ScaledSize(new Size(240, 272));
            }
            else if (branchType.Equals(BrancheType.GEO))
            {
                size = new Size(385, 22);
                size = DpiScale.ScaledSize(size);
                location = (Point)DpiScale.ScaledSize(new Size(200, 126));
            }
            else
            {
                location.Y -= 2 * size.Height;
                location.X -= size.Width;
            }
            this.controlProgressBar1.Location = location;
            this.controlProgressBar1.Size = size;

            this.controlProgressBar1.ColorBarBorder = Colors.evnedexRed;
            this.controlProgressBar1.ColorBarCenter = Colors.evnedexRed;
            this.controlProgressBar1.ColorText = Colors.evnedexLightGray;
            this.controlProgressBar1.ColorBackGround = Colors.evnedexDarkGray;
            this.controlProgressBar1.ColorPenIn = Colors.evnedexDarkGray;
            this.controlProgressBar1.ColorPenOut = Colors.evnedexDarkGray;
            this.controlProgressBar1.ColorPenOut2 = Colors.evnedexDarkGray;

            // The label defaults to the light gray and switches to the dark gray for AR, B2C and
            // VIEWER, leaving ME and GEO light.
            this.controlLabelCopyright.ForeColor = Colors.evnedexLightGray;
            if (branchType == BrancheType.AR || branchType == BrancheType.B2C || branchType == BrancheType.VIEWER)
                this.controlLabelCopyright.ForeColor = Colors.evnedexDarkGray;
            // The label sits directly under the bar, offset by the scaled bar height, and takes
            // the bar's size.
            location.Y += size.Height;
            this.controlLabelCopyright.Location = location;
            this.controlLabelCopyright.Size = size;
        }
        #endregion Member Functions (utilities)

        #region Member Functions (3rd Party)

        /// <summary>
        /// A null branch or language counts as empty. An empty or unknown branch ends on the
        /// default architecture image in English with the AR layout; an unknown branch also logs a
        /// warning. On a few fixed calendar days each year a holiday image replaces every branch's
        /// image while keeping the AR layout.
        /// </summary>
        public void SetBackground(string branch, string language)
        {
            Bitmap image = null;
            BrancheType branchType = BrancheType.AR;
            if (branch == null)
                branch = "";
            if (language == null)
                language = "";

            if(!String.IsNullOrEmpty(branch))
            {
                DateTime dateNow = DateTime.Now;
                
                if((dateNow.Month == 10 && dateNow.Day == 31) || (dateNow.Month == 11 && dateNow.Day <= 2))
                {
                    image = Resources.ELITECAD_main_halloween;
                }
                else
                {
                    // Branch names compare case-insensitively under the current culture; the ar
                    // and me variants of each viewer share one image and the VIEWER layout.
                    if (branch.Equals("ar", StringComparison.CurrentCultureIgnoreCase))
                        image = GetArchitectureBitmapByLanguage(language);
                    else if (branch.Equals("me", StringComparison.CurrentCultureIgnoreCase))
                    {
                        image = GetMechanicBitmapByLanguage(language);
                        branchType = BrancheType.ME;
                    }
                    else if (branch.Equals("gbrar", StringComparison.CurrentCultureIgnoreCase) || branch.Equals("gbrme", StringComparison.CurrentCultureIgnoreCase))
                    {
                        image = Resources.ELITECAD_proviewer;
                        branchType = BrancheType.VIEWER;
                    }
                    else if (branch.Equals("gbr_freeviewer_ar", StringComparison.CurrentCultureIgnoreCase) || branch.Equals("gbr_freeviewer_me", StringComparison.CurrentCultureIgnoreCase))
                    {
                        image = Resources.ELITECAD_freeviewer;
                        branchType = BrancheType.VIEWER;
                    }
                    else if (branch.Equals("gbr_styleviewer_ar", StringComparison.CurrentCultureIgnoreCase) || branch.Equals("gbr_styleviewer_me", StringComparison.CurrentCultureIgnoreCase))
                    {
                        image = Resources.ELITECAD_styleviewer;
                        branchType = BrancheType.VIEWER;
                    }
                    else if (branch.Equals("gbr_bimviewer_ar", StringComparison.CurrentCultureIgnoreCase) || branch.Equals("gbr_bimviewer_me", StringComparison.CurrentCultureIgnoreCase))
                    {
                        image = Resources.ELITECAD_bimviewer;
                        branchType = BrancheType.VIEWER;
                    }
                    else if (branch.Equals("gbrb2c", StringComparison.CurrentCultureIgnoreCase))
                    {
                        image = Resources.ELITECAD_main_b2c;
                        branchType = BrancheType.B2C;
                    }
                    else if (branch.Equals("geo", StringComparison.CurrentCultureIgnoreCase))
                    {
                        image = Resources.ELITECAD_main_geo;
                        branchType = BrancheType.GEO;
                    }
                    else
                    {
                        branch = "";
                        AppLogging.LogWarning("invalid background");
                    }
                }
            }
            if (image == null || String.IsNullOrEmpty(branch))
            {
                branchType = BrancheType.AR;
                image = Resources.ELITECAD_main_ar_en;
            }
            // Must run before SetBackground, because GetScaledBitmap reads scaleFactor. A DPI
            // factor of 1.5 draws images at 0.75, on every call.
            scaleFactor = DpiScale.ScaleFactor / 2.0;
            if (image != null)
            {
                SetBackground(image);
                image.Dispose(); // each resource read is a new bitmap
                Init(branchType);
            }
        }

        /// <summary>
        /// Only "de" selects the German image, compared case-insensitively; any other language,
        /// including empty, gets the English one.
        /// </summary>
        private Bitmap GetArchitectureBitmapByLanguage(string language)
		{
			Bitmap map = null;
			if (language.Equals("de", StringComparison.CurrentCultureIgnoreCase))
			{
				map = Resources.ELITECAD_main_ar_de;
			}
			else
			{
				map = Resources.ELITECAD_main_ar_en;
			}
			return map;
		}

        /// <summary>
        /// Same language rule as GetArchitectureBitmapByLanguage, for the ME images.
        /// </summary>
        private Bitmap GetMechanicBitmapByLanguage(string language)
		{
			Bitmap map = null;
			if (language.Equals("de", StringComparison.CurrentCultureIgnoreCase))
			{
				map = Resources.ELITECAD_main_me_de;
			}
			else
			{
				map = Resources.ELITECAD_main_me_en;
			}
			return map;
		}
		#endregion Member Functions (3rd Party)
		#region Properties

		public double Progress
		{
			set
			{
				// Truncates, then clamps to 0 through 100: 42.9 becomes 42, 150.7 becomes 100 and
				// -3.2 becomes 0.
				int sValue = (int) value;
				if (sValue < 0)
					sValue = 0;
				if (sValue > 100)
					sValue = 100;
				controlProgressBar1.Position = sValue;
			}
		}

		public string Message
		{
			// Refreshes the whole form so the new text is painted immediately rather than on a
			// later paint message.
			set { controlProgressBar1.Text = value; Refresh(); }
		}

        #endregion Properties

        protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			// The form owns the scaled bitmap, so it disposes it here along with the components.
			if (disposing && bitmap != null)
				bitmap.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.controlProgressBar1 = new ControlProgressBar();
			this.controlLabelCopyright = new ControlLabel();
			this.SuspendLayout();
			// 
			// controlProgressBar1
			// 
			this.controlProgressBar1.BackColor = System.Drawing.Color.Transparent;
			this.controlProgressBar1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.controlProgressBar1.ColorBackGround = utilUI.Colors.evnedexDarkGray;
			this.controlProgressBar1.ColorBarBorder = utilUI.Colors.evnedexRed;
			this.controlProgressBar1.ColorBarCenter = utilUI.Colors.evnedexRed;
			this.controlProgressBar1.ColorPenIn = utilUI.Colors.evnedexDarkGray;
			this.controlProgressBar1.ColorPenOut = utilUI.Colors.evnedexDarkGray;
			this.controlProgressBar1.ColorPenOut2 = utilUI.Colors.evnedexDarkGray;
			this.controlProgressBar1.ColorText = utilUI.Colors.evnedexLightGray;
			this.controlProgressBar1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.controlProgressBar1.ForeColor = utilUI.Colors.evnedexLightGray;
			this.controlProgressBar1.GradientStyle = Framework.Controls.GradientMode.Vertical;
			this.controlProgressBar1.Location = new System.Drawing.Point(25, 29);
			this.controlProgressBar1.Margin = new System.Windows.Forms.Padding(0);
			this.controlProgressBar1.Name = "controlProgressBar1";
			this.controlProgressBar1.Position = 50;
			this.controlProgressBar1.PositionMax = 100;
			this.controlProgressBar1.PositionMin = 0;
			this.controlProgressBar1.Size = new System.Drawing.Size(240, 24);
			this.controlProgressBar1.SteepDistance = 0;
			this.controlProgressBar1.SteepWidth = 1;
			this.controlProgressBar1.TabIndex = 2;
			this.controlProgressBar1.Text = "controlProgressBar1";
			this.controlProgressBar1.TextShadow = false;
			this.controlProgressBar1.TextCentered = false;
			// 
			// controlLabelCopyright
			// 
			this.controlLabelCopyright.BackColor = System.Drawing.Color.Transparent;
			this.controlLabelCopyright.Font = new System.Drawing.Font("Segoe UI", 10F);
			this.controlLabelCopyright.ForeColor = utilUI.Colors.evnedexDarkGray;
			this.controlLabelCopyright.Location = new System.Drawing.Point(25, 53);
			this.controlLabelCopyright.Name = "controlLabelCopyright";
			this.controlLabelCopyright.Size = new System.Drawing.Size(240, 21);
			this.controlLabelCopyright.Style = utilUIDotNet.Controls.ControlLabelStyle.Standard;
			this.controlLabelCopyright.TabIndex = 3;
			this.controlLabelCopyright.Text = " © EVNEDEX GmbH (1993 - 2022)";
			this.controlLabelCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.controlLabelCopyright.TooltipText = "";
			this.controlLabelCopyright.WordWrap = false;
			// 
			// FormSplash
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(291, 80);
			this.Controls.Add(this.controlLabelCopyright);
			this.Controls.Add(this.controlProgressBar1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.Name = "FormSplash";
			this.ShowInTaskbar = false;
			this.Text = "ELITECAD";
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code
	}
}
