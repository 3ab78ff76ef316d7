using System;
using System.IO;

namespace WhatsApp.Manager
{
    /// <summary>
    /// Where backups go and the state of today's backup. A phone's backup lands in
    /// BackupDbFolder/&lt;serial&gt;, its app data under apps/com.whatsapp/db and its pulled media under Media.
    /// </summary>
    public static class BackupManager
    {
        public static string BackupDbFolder { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WhatsAppBackup");

        /// <summary>The media folder of the backup being shown.</summary>
        public static string BackupMediaPath { get; set; }

        /// <summary>False when the original app could not be put back on the phone after a backup.</summary>
        public static bool RestallWhatsAppSucceed { get; set; } = true;

        /// <summary>Set once a backup has completed.</summary>
        public static bool CompleteEveryDayDbFlag { get; set; }

        /// <summary>True when the phone's backup database was made today.</summary>
        public static bool IsHaveValidDbFiles(string folder, string serial)
        {
            string database = Path.Combine(folder, serial, "apps", "com.whatsapp", "db", "msgstore.db");
            return File.Exists(database) && File.GetLastWriteTime(database).Date == DateTime.Today;
        }
    }
}
