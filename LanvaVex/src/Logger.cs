/*
 * Writes log lines with a local time stamp to one file in the user's temp folder.
 */
using System;
using System.IO;

namespace LanvaVex
{
    /// <summary>
    /// Appends time-stamped lines to LanvaVex.log in the temp folder.
    /// </summary>
    public static class Logger
    {
        private static readonly string s_Path = Path.Combine(Path.GetTempPath(), "LanvaVex.log");
        private static readonly object s_Lock = new object();

        public static void Write(string text)
        {
            // Serialises writers within this process so lines from different threads don't
            // interleave. An I/O error from AppendAllText reaches the caller.
            lock (s_Lock)
            {
                File.AppendAllText(s_Path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
            }
        }

        public static void Write(string format, params object[] args)
        {
            Write(string.Format(format, args));
        }

        public static void Write(Exception ex, string text)
        {
            Write(text + ": " + ex);
        }
    }
}
