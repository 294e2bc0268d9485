/*
 * Tests ControlWebClient and ControlWebBrowser against servers on the loopback address. Serve
 * starts a one-request HttpListener on a background thread, and Download starts an asynchronous
 * download and runs the message loop until its completed event has fired. The browser tests call
 * the protected OnNavigating through Ui.Raise. They read the private navigationTimeOut timer to
 * see whether a navigation timeout is pending.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using utilUIDotNet.Controls;
using Xunit;

namespace utilUIDotNet.Tests
{
    public class WebTests
    {
        /// <summary>An HTTP server on 127.0.0.1 that answers one request with the given handler.</summary>
        private static string Serve(Action<HttpListenerResponse> answer)
        {
            int port = new Random().Next(20000, 40000);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The thread serves one request. GetContext blocks until it arrives and the handler
            // fills in the response. The finally block closes the listener whether the handler
            // succeeds or throws, and a swallowed exception shows up as an error on the client
            // side.
            new Thread(() =>
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    answer(context.Response);
                    context.Response.Close();
                }
                catch (Exception) { }
                finally { listener.Close(); }
            }) { IsBackground = true }.Start();
            // The listener answers any path under its prefix, so "/file" only names the request.
            return "http://127.0.0.1:" + port + "/file";
        }

        private static AsyncCompletedEventArgs Download(ControlWebClient client, string url, string file, int seconds)
        {
            AsyncCompletedEventArgs done = null;
            // The handler only records the args; RunUntil keeps this thread's messages flowing so
            // that a completion delivered to it can run.
            client.DownloadFileCompleted += (sender, e) => done = e;
            client.DownloadFileAsync(new Uri(url), file);
            // Fails the test if no completion arrives in time; otherwise the caller inspects the
            // returned args.
            Assert.True(Ui.RunUntil(() => done != null, seconds * 1000));
            return done;
        }

        [Fact]
        public void DownloadsAFileAndKeepsItsStatus()
        {
            string file = Path.GetTempFileName();
            string url = Serve(response =>
            {
                byte[] body = System.Text.Encoding.UTF8.GetBytes("hello");
                // The length matches the five-byte body, so the client receives a complete file.
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            });
            using (ControlWebClient client = new ControlWebClient())
            {
                AsyncCompletedEventArgs done = Download(client, url, file, 10);
                Assert.Null(done.Error);
                // The client keeps the server's status code after the asynchronous download.
                Assert.Equal(HttpStatusCode.OK, client.StatusCode);
                // Mono's client may report the last progress after completion.
                Assert.True(Ui.RunUntil(() => client.FileDownloadSuccessful, 2000));
                Assert.Equal("hello", File.ReadAllText(file));
            }
        }

        [Fact]
        public void NotFoundKeepsItsStatusCode()
        {
            // The response carries only status 404 and no body; Close in Serve sends it.
            string url = Serve(response => response.StatusCode = 404);
            using (ControlWebClient client = new ControlWebClient())
            {
                // DownloadString throws on a 404, yet the client still records NotFound and does
                // not mark a successful download.
                Assert.Throws<WebException>(() => client.DownloadString(url));
                Assert.Equal(HttpStatusCode.NotFound, client.StatusCode);
                Assert.False(client.FileDownloadSuccessful);
            }
        }

        [Fact]
        public void StalledDownloadIsCancelledAsATimeout()
        {
            // A raw socket, so that the first bytes go out at once and the rest never comes.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick a free port, which LocalEndpoint reports once Start has
            // run.
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/file";
            new Thread(() =>
            {
                using (var socket = listener.AcceptSocket())
                {
                    // The header promises 1000 bytes but only 10 follow, so the client keeps
                    // waiting for the other 990.
                    byte[] head = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\n\r\n0123456789");
                    socket.Send(head);
                    // The socket stays open 13 seconds with nothing more sent, so the download can
                    // only end with the client giving up; Download allows 20 seconds.
                    Thread.Sleep(13000);
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
            using (ControlWebClient client = new ControlWebClient())
            {
                AsyncCompletedEventArgs done = Download(client, url, Path.GetTempFileName(), 20);
                // A stall is reported as a cancelled completion whose error is a WebException with
                // status Timeout and exactly this message text.
                Assert.True(done.Cancelled);
                WebException error = Assert.IsType<WebException>(done.Error);
                Assert.Equal(WebExceptionStatus.Timeout, error.Status);
                Assert.Equal("Die Verbindung wurde unterbrochen.", error.Message);
            }
        }

        [Fact]
        public void MakeUriTakesHttpHttpsAndFileOnly()
        {
            // Only absolute http, https and file URIs give a result; other schemes, plain text and
            // null give null.
            Assert.NotNull(ControlWebClient.MakeUri("http://127.0.0.1/a"));
            Assert.NotNull(ControlWebClient.MakeUri("https://127.0.0.1/a"));
            Assert.NotNull(ControlWebClient.MakeUri("file:///tmp/a.html"));
            Assert.Null(ControlWebClient.MakeUri("ftp://127.0.0.1/a"));
            Assert.Null(ControlWebClient.MakeUri("no uri at all"));
            Assert.Null(ControlWebClient.MakeUri(null));
        }

        /// <summary>
        /// The private timer's Enabled flag shows whether a navigation timeout is pending.
        /// </summary>
        private static bool TimerRunning(ControlWebBrowser browser)
        {
            var timer = (System.Windows.Forms.Timer)typeof(ControlWebBrowser)
                .GetField("navigationTimeOut", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(browser);
            return timer.Enabled;
        }

        private static WebBrowserNavigatingEventArgs Navigate(ControlWebBrowser browser, string url)
        {
            // The args name an empty target frame; after the call, the caller reads Cancel to see
            // whether the browser blocked the navigation.
            var e = new WebBrowserNavigatingEventArgs(new Uri(url), "");
            Ui.Raise(browser, "OnNavigating", e);
            return e;
        }

        [Fact]
        public void BrowserNavigationStartsTheTimeoutThatEndsWithTheDefaultPage()
        {
            using (ControlWebBrowser browser = new ControlWebBrowser { TimeOut = 100 })
            {
                // Nothing listens on port 1, so the page never loads; the navigation is allowed
                // and arms the timer with the 100 ms TimeOut.
                Assert.False(Navigate(browser, "http://127.0.0.1:1/page").Cancel);
                Assert.True(TimerRunning(browser));
                // With a default page set, the expiring timeout stops its own timer; RunUntil
                // waits up to 3 seconds for that.
                browser.DefaultPage = "<html><body>offline</body></html>";
                Assert.True(Ui.RunUntil(() => !TimerRunning(browser)));

                // Navigating to about:blank leaves the timer off.
                Navigate(browser, "about:blank");
                Assert.False(TimerRunning(browser));

                Navigate(browser, "http://127.0.0.1:1/page");
                // Disposing while a timeout is pending stops the timer; the using block then
                // disposes the browser once more.
                browser.Dispose();
                Assert.False(TimerRunning(browser));
            }
        }

        [Fact]
        public void BrowserBlocksFileNavigationsWithoutStartingTheFile()
        {
            // A script named xdg-open goes first on PATH and writes its argument to opened.txt, so
            // that file exists only if something launched xdg-open.
            string bin = Path.Combine(Path.GetTempPath(), "opener" + Guid.NewGuid().ToString("N"));
            string opened = Path.Combine(bin, "opened.txt");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                using (ControlWebBrowser browser = new ControlWebBrowser())
                {
                    // The file navigation is cancelled, no timeout starts, and after a second no
                    // file has been written.
                    Assert.True(Navigate(browser, "file:///tmp/manual.pdf").Cancel);
                    Assert.False(TimerRunning(browser));
                    Thread.Sleep(1000);
                    Assert.False(File.Exists(opened));
                }
            }
            finally
            {
                // PATH belongs to the whole process, so it is restored even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void BrowserWithADefaultPageCancelsTheErrorPage()
        {
            using (ControlWebBrowser browser = new ControlWebBrowser { DefaultPage = "<html>offline</html>" })
            {
                // With a default page set, a navigation to this error page is cancelled and starts
                // no timeout.
                Assert.True(Navigate(browser, "res://ieframe.dll/navcancl.htm").Cancel);
                Assert.False(TimerRunning(browser));
            }
        }
    }
}
