/*
 * Web browser control that keeps navigation within limits and falls back to a default page. Each
 * URL set through Url gets a random elrnd query parameter. A timer started in OnNavigating and
 * stopped in OnNavigated or DocumentCompleted loads the default page when navigation takes longer
 * than TimeOut. OnNavigating also replaces error pages and offline navigations with the default
 * page and cancels file navigations. DocumentCompleted scales the page to the control width and
 * hooks link clicks so their target opens outside the control.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace utilUIDotNet.Controls
{
    [ToolboxItem(true)]
    public class ControlWebBrowser : WebBrowser
    {
        /// <summary>
        /// Empty means no fallback: LoadDefaultPage then does nothing and OnNavigating skips its
        /// redirect to the default page.
        /// </summary>
        private string defaultPage = "";
        private System.Windows.Forms.Timer navigationTimeOut = new System.Windows.Forms.Timer();
        private bool useTimeOut;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Returns API.InternetGetConnectedState, queried anew on every read.
        /// </summary>
        public static bool CheckConnection
        {
            get { return CutilDotNet.Util.API.InternetGetConnectedState(out int _, 0); }
        }

        [DefaultValue(null)]
        new public Uri Url
        {
            get { return base.Url; }
            set
            {
                // Adds the parameter only to non-empty, non-file URIs whose query doesn't already
                // contain "elrnd", so a URL that already carries one is not extended again.
                if ((value is not null) && !(string.IsNullOrEmpty(value.OriginalString)) &&
                    (value.Scheme != Uri.UriSchemeFile) && !value.Query.Contains("elrnd"))
                {
                    string query;
                    System.Random r = new System.Random();
                    if (string.IsNullOrEmpty(value.Query))
                        query = "?";
                    else
                        query = "&";
                    Uri tmpUri = ControlWebClient.MakeUri(string.Format("{0}{1}elrnd={2}", value.OriginalString, query, r.Next(1111, 9999)), UriKind.RelativeOrAbsolute);
                    // If MakeUri rejects the result, the original URI is navigated unchanged.
                    if (tmpUri is not null)
                        value = tmpUri;
                }

                base.Url = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DefaultPage
        {
            set { this.defaultPage = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DisplayHtml
        {
            set
            {
                // Clears the current page before the new HTML is set; any exception from writing
                // the empty string is swallowed.
                this.Navigate("about:blank");

                try
                {
                    if (this.Document != null)
                    {
                        this.Document.Write(string.Empty);
                    }
                }
                catch (Exception)
                {
                }

                // A null or empty value leaves the blank page.
                if (!string.IsNullOrEmpty(value))
                {
                    this.DocumentText = value;
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int TimeOut
        {
            // After a non-positive value this still returns the last positive interval, although
            // the timeout is off.
            get { return navigationTimeOut.Interval; }
            set
            {
                this.navigationTimeOut.Stop();
                // Zero or negative turns the timeout off and leaves Interval untouched, since a
                // WinForms Timer rejects intervals below 1.
                this.useTimeOut = (value > 0);
                if (this.useTimeOut)
                {
                    this.navigationTimeOut.Interval = value;
                }
            }
        }
        
        
        public ControlWebBrowser()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer
                | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();

            this.DoubleBuffered = true;
            this.navigationTimeOut.Tick += new System.EventHandler(this.NavigationTimeOut_Tick);
            // Ten-second default; the setter also stops the timer.
            this.TimeOut = 10000;
        }


        #region Events

        private void NavigationTimeOut_Tick(object? sender, EventArgs e)
        {
            // Stopped first so the fallback navigation restarts it fresh in OnNavigating.
            this.navigationTimeOut.Stop();
            this.LoadDefaultPage();
        }
        #endregion




        #region Functions

        public void LoadDefaultPage()
        {
            if (string.IsNullOrEmpty(this.defaultPage))
                return;
            // A default page that isn't an absolute http, https or file URI is written as HTML
            // below. A relative string also ends up there: TryCreate accepts it, but reading
            // Scheme of a relative Uri throws, and MakeUri returns null.
            Uri tmpUri = ControlWebClient.MakeUri(this.defaultPage, UriKind.RelativeOrAbsolute);
            if (tmpUri is not null)
            {
                // Without a connection a web page would be cancelled again in OnNavigating; a file needs none.
                if (tmpUri.Scheme == Uri.UriSchemeFile || CheckConnection)
                    this.Url = tmpUri;
                // When offline with a web address nothing is loaded, and the HTML fallback is not
                // used either.
                return;
            }

            this.DisplayHtml = this.defaultPage;
        }
        #endregion




        #region Overridens

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
        private void ControlWebBrowser_DocumentCompleted(object? sender, WebBrowserDocumentCompletedEventArgs e)
        {
            this.navigationTimeOut.Stop();
            WebBrowser? wb = sender as WebBrowser;
            if (wb is null || wb.Document is null)
                return;

            if (wb.Document.Body != null)
            {
                if (!wb.Document.Body.ClientRectangle.IsEmpty)
                {
                    // Scales the body to the control width: an 800-pixel control and a 1000-pixel
                    // body give zoom 0.8. It is written as "zoom: 0.8;" with a dot because of the
                    // invariant culture, and appended to any existing body style.
                    double zoom = (double)this.ClientRectangle.Width / wb.Document.Body.ClientRectangle.Width;
                    if (zoom != 1)
                    {
                        string zoomStyle = string.Format(System.Globalization.CultureInfo.InvariantCulture, "zoom: {0};", Math.Round(zoom, 2));
                        if (!string.IsNullOrEmpty(wb.Document.Body.Style))
                            zoomStyle = string.Format("{0} {1}", wb.Document.Body.Style, zoomStyle);
                        wb.Document.Body.Style = zoomStyle;
                    }
                }
            }

            HtmlElementCollection elColl = wb.Document.All;
            foreach (HtmlElement tmpEl in elColl)
            {
                if (!string.IsNullOrEmpty(tmpEl.TagName)
                    && (tmpEl.TagName.Equals("AREA", StringComparison.CurrentCultureIgnoreCase) || tmpEl.TagName.Equals("A", StringComparison.CurrentCultureIgnoreCase))
                   )
                {
                    // Removing before adding keeps one subscription per element even when
                    // DocumentCompleted fires again for the same document.
                    tmpEl.MouseUp -= new HtmlElementEventHandler(Tag_MouseUp);
                    tmpEl.MouseUp += new HtmlElementEventHandler(Tag_MouseUp);
                }
            }
        }

        private void Tag_MouseUp(object? sender, System.Windows.Forms.HtmlElementEventArgs e)
        {
            // Takes the first double-quoted href value from the element's outer HTML;
            // single-quoted or unquoted hrefs don't match, and the click is then ignored.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("href=\\\"(.+?)\\\"");
            string? outerHtmlMatch = null;
            this.navigationTimeOut.Stop();
            HtmlElement? he = sender as HtmlElement;
            if (he is null)
                return;
            try
            {
                System.Text.RegularExpressions.Match match = reg.Match(he.OuterHtml);
                if ((match is not null) && match.Success)
                    outerHtmlMatch = match.Groups[1].Value;
            }
            catch { }
            if (string.IsNullOrEmpty(outerHtmlMatch))
                return;
            // Requires an absolute http, https or file URI, so relative hrefs yield null.
            Uri tmpUri = ControlWebClient.MakeUri(outerHtmlMatch, UriKind.Absolute);
            // Only web links go to the browser of the system; a page's file links are not started.
            if (tmpUri is not null && tmpUri.Scheme != Uri.UriSchemeFile)
                CutilDotNet.Helper.FileHelper.StartProcess(tmpUri.ToString());
        }

        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.defaultPage) && e.Url is not null)
            {
                // With a default page set, the IE error page and any web URL while offline are
                // replaced by the default page. This branch returns before base.OnNavigating, so
                // the Navigating event is not raised for them.
                if (e.Url.AbsoluteUri.StartsWith("res://ieframe.dll") || (!e.Url.AbsoluteUri.StartsWith("about:blank") && e.Url.Scheme != Uri.UriSchemeFile && !CheckConnection))
                {
                    e.Cancel = true;
                    this.LoadDefaultPage();
                    return;
                }
            }

            // about:blank, as used by DisplayHtml, is neither cancelled nor timed.
            if ((e.Url is not null) && !(e.Url.ToString().StartsWith("about:blank")))
            {
                if (e.Url.Scheme == Uri.UriSchemeFile)
                {
                    // A page that navigates to a local file is blocked: the file is not started.
                    e.Cancel = true;
                }
                else if (!this.navigationTimeOut.Enabled && this.useTimeOut)
                {
                    // Started only if not already running, so further navigations within one load
                    // keep the first deadline.
                    this.navigationTimeOut.Start();
                    this.navigationTimeOut.Enabled = true;
                }
            }
            // Still raised when the file branch set Cancel, so handlers see the cancelled request.
            base.OnNavigating(e);
        }

        protected override void OnNavigated(WebBrowserNavigatedEventArgs e)
        {
            // The timeout therefore covers the time until Navigated, not until the document has
            // fully loaded.
            this.navigationTimeOut.Stop();
            base.OnNavigated(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
                this.navigationTimeOut.Dispose();

            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "UserControlButton";
            this.Size = new System.Drawing.Size(91, 26);
            this.DocumentCompleted += ControlWebBrowser_DocumentCompleted;
            this.ResumeLayout(false);

        }
        #endregion
    }
}
