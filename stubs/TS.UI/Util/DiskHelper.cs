// Stand-in for the maker's utility library (the util namespace WhatsAppDataViewModel imports):
// free space of fixed drives and folder sizes.
using System.IO;
using System.Linq;

namespace Tenorshare.Util
{
    public static class DiskHelper
    {
        /// <summary>
        /// The root of the fixed drive with the most free space, or "" when there is none.
        /// </summary>
        public static string GetHardDiskLargestFreeSpace()
        {
            var drive = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .OrderByDescending(d => d.AvailableFreeSpace).FirstOrDefault();
            return drive == null ? "" : drive.RootDirectory.FullName;
        }

        public static long GetHardDiskFreeSpace(string path)
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
        }

        public static long GetFolderSize(string path)
        {
            return Directory.Exists(path) ? new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;
        }
    }
}
