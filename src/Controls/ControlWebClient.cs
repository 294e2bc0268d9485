/*
 * WebClient that remembers the HTTP status of the last response and adds an inactivity timeout to
 * asynchronous file downloads. A one-shot thread-pool timer is rearmed for ten seconds by every
 * progress report. If it fires, CheckStatus flags the timeout and cancels, and
 * OnDownloadFileCompleted turns that cancellation into a WebException with status Timeout. MakeUri
 * is a shared helper that admits only http, https and file URIs.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using CutilDotNet.Translation;

namespace utilUIDotNet.Controls
{
    public class ControlWebClient : WebClient
    {
        /// <summary>
        /// Set from successful and failed HTTP responses alike; it keeps its previous value for
        /// non-HTTP responses or errors without a response.
        /// </summary>
        private HttpStatusCode statusCode;
        private System.Threading.Timer timerDownloadFile;
        private AutoResetEvent autoEvent;
        private bool downloadIsTimedOut;
        private const int timerDownloadFileTimeout = 10000;
        private bool downloadSuccessful;

        public bool FileDownloadSuccessful
        {
            get { return this.downloadSuccessful; }
        }
        public HttpStatusCode StatusCode
        {
            get { return this.statusCode; }
        }

        public ControlWebClient()
            : base()
        {
            this.Encoding = System.Text.Encoding.UTF8;
            this.downloadSuccessful = false;
            this.autoEvent = new AutoResetEvent(false);
            // Created disarmed, with due time and period of -1; only progress reports arm it.
            this.timerDownloadFile = new System.Threading.Timer(new TimerCallback(CheckStatus),
                    autoEvent, -1, -1);
            // Mono's WebClient reports progress only while the event has a subscriber; the timeout
            // and FileDownloadSuccessful depend on it.
            this.DownloadProgressChanged += delegate { };
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = null;
            try
            {
                response = base.GetWebResponse(request);
                HttpWebResponse? hwr = response as HttpWebResponse;
                if (hwr is not null)
                    this.statusCode = hwr.StatusCode;
            }
            catch (WebException wex)
            {
                HttpWebResponse? hwr = wex.Response as HttpWebResponse;
                if (hwr is not null)
                    this.statusCode = hwr.StatusCode;
                // The status is recorded before the exception is rethrown unchanged, so a 404 can
                // be read from StatusCode in the caller's catch.
                throw;
            }
            return response;
        }

        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            WebResponse response = null;
            try
            {
                response = base.GetWebResponse(request, result);
                HttpWebResponse? hwr = response as HttpWebResponse;
                if (hwr is not null)
                    this.statusCode = hwr.StatusCode;
            }
            catch (WebException wex)
            {
                HttpWebResponse? hwr = wex.Response as HttpWebResponse;
                if (hwr is not null)
                    this.statusCode = hwr.StatusCode;
                throw;
            }
            return response;
        }

        public static Uri? MakeUri(string uriString, System.UriKind kind = System.UriKind.Absolute)
        {
            Uri? uri = null;
            try
            {
                if (System.Uri.TryCreate(uriString, kind, out uri))
                {
                    if ((uri.Scheme == Uri.UriSchemeHttps) || (uri.Scheme == Uri.UriSchemeHttp) || (uri.Scheme == Uri.UriSchemeFile))
                        return uri;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            // Every report pushes the deadline ten seconds ahead, so the timeout measures silence
            // rather than total time; before the first report there is no deadline.
            this.timerDownloadFile.Change(ControlWebClient.timerDownloadFileTimeout, -1);
            // 500 of 1000 bytes gives false and 1000 of 1000 gives true; when the server sends no
            // length, TotalBytesToReceive is -1 and the flag stays false.
            this.downloadSuccessful = (e.BytesReceived == e.TotalBytesToReceive);
            base.OnDownloadProgressChanged(e);
        }

        protected override void OnDownloadFileCompleted(AsyncCompletedEventArgs e)
        {
            // Disarms the timer so it cannot fire after completion.
            this.timerDownloadFile.Change(-1, -1);
            // A cancellation by the caller, without the timeout flag, is passed on unchanged.
            if (e.Cancelled && this.downloadIsTimedOut)
            {
                WebResponse? wr = null;
                WebException? we = e.Error as WebException;
                if (we is not null)
                    wr = we.Response;
                we = new WebException(TrtMsg.Get(TrtMsg.Group.WebClient, 11405, "Die Verbindung wurde unterbrochen."), (Exception?)null, WebExceptionStatus.Timeout, wr);
                e = new AsyncCompletedEventArgs(we, e.Cancelled, e.UserState);
            }
            // Reset so the next download starts without a leftover timeout flag.
            this.downloadIsTimedOut = false;
            base.OnDownloadFileCompleted(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.timerDownloadFile.Dispose();
                this.autoEvent.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs on a thread-pool thread after ten seconds without progress; it disarms the timer
        /// first so the callback fires only once per silence.
        /// </summary>
        public void CheckStatus(object stateInfo)
        {
            this.timerDownloadFile.Change(-1, -1);
            this.downloadIsTimedOut = true;
            this.CancelAsync();
        }
    }
}
