using System;
using System.IO;

namespace WhatsApp.Helper
{
    /// <summary>
    /// Appends tagged lines to today's log file under &lt;app folder&gt;/Logs; safe from any thread.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _lock = new object();
        private static readonly string LogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        public static void WriteLog(string tag, string message)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        string.Format("{0:HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, tag, message, Environment.NewLine));
                }
            }
            catch (Exception)
            {
                // Logging never breaks the caller.
            }
        }

        public static void WriteLog(string tag, string message, Exception ex)
        {
            WriteLog(tag, message + Environment.NewLine + ex);
        }
    }
}
