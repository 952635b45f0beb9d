using System;
using System.IO;

namespace CoreLibrary
{
    /// <summary>
    /// File log: appends timestamped lines to log.txt in the application's base folder.
    /// </summary>
    public static class Logger
    {
        private static readonly object g_Lock = new object();

        public static void LogMsg(string msg)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            lock (g_Lock)
            {
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
        }

        public static void LogException(Exception ex)
        {
            LogMsg(TransformException(ex, ""));
        }

        /// <summary>
        /// The text that is logged for an exception: source, type, message and stack trace.
        /// </summary>
        public static string TransformException(Exception ex, string source)
        {
            return source + " " + ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace;
        }
    }
}
