// Stand-in for CutilDotNet.Util, the host's utility library (not served by any registry):
// callbacks to the host, the application's idle event, tracing and logging.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace CutilDotNet.Util
{
    public class DotNetCallbackArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void DotNetCallbackEventHandler(object sender, DotNetCallbackArgs args);

    /// <summary>
    /// The callback into the host program. The host is not here: Host stands for it, and without
    /// one nothing handles the callback.
    /// </summary>
    public class Callback
    {
        public static DotNetCallbackEventHandler Host;

        public bool Execute(object sender, DotNetCallbackArgs args)
        {
            Host?.Invoke(sender, args);
            return args.Handled;
        }
    }

    /// <summary>Raises Idle whenever the application's message loop goes idle.</summary>
    public static class IdleHandler
    {
        public delegate void IdleEventHandler();

        private static IdleEventHandler idle;

        static IdleHandler()
        {
            Application.Idle += (sender, e) => idle?.Invoke();
        }

        public static event IdleEventHandler Idle
        {
            add { idle += value; }
            remove { idle -= value; }
        }
    }

    /// <summary>The log that warnings, errors and exceptions are written to; it can be read back.</summary>
    public static class AppLogging
    {
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "CutilDotNet.log");

        public static bool StopOnError { get; set; }

        public static void LogWarning(string text)
        {
            Write("Warning", text);
        }

        internal static void Write(string kind, string text)
        {
            string line = DateTime.Now.ToString("s") + " " + kind + ": " + text;
            Trace.WriteLine(line);
            lock (LogFile)
                File.AppendAllText(LogFile, line + Environment.NewLine);
        }
    }

    public static class InternalTrace
    {
        public static void Error(string text)
        {
            AppLogging.Write("Error", text);
        }
    }

    public static class ExceptionHandler
    {
        public static void Handle(Exception e)
        {
            AppLogging.Write("Exception", e.ToString());
        }

        public static void Log(Exception e)
        {
            AppLogging.Write("Exception", e.ToString());
        }
    }

    public static class DebugUtil
    {
        /// <summary>Logging windows stay hidden until this time.</summary>
        public static DateTime ShowLoggingTime { get; private set; }

        public static void SetShowLoggingTime(DateTime time)
        {
            ShowLoggingTime = time;
        }
    }

    /// <summary>Plain stand-in for the host program's API (the host is a CAD system): it has no icon and no file bitmaps.</summary>
    public static class ELITEAPI
    {
        public static System.Drawing.Icon GetEliteIcon()
        {
            return null;
        }

        public static IntPtr GetEliteFileBitmap(string fileName)
        {
            return IntPtr.Zero;
        }
    }
}
