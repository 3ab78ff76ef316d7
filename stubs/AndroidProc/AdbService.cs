// Stand-in for the phone and ADB library (AndroidProc): ADB's file and package work, done on the
// phone's folder. "/sdcard/..." is <phone>/sdcard/..., an app's data is <phone>/data/data/<package>,
// its installed APK <phone>/data/app/<package>/base.apk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AndroidProc
{
    public enum AdbSdkError
    {
        AdbSdkSucceed = 0,
        AdbSdkDeviceNotFound,
        AdbSdkFileNotExist,
        AdbSdkTimeout,
        AdbSdkInstallUserRestricted,
        AdbSdkBackupPasswordError,
        AdbSdkUnknownError
    }

    public class AndroidFileInfo
    {
        public string Name { get; set; }
        public DateTime Time { get; set; }
        public long Size { get; set; }
    }

    public class AndroidDirectoryInfo
    {
        public string Name { get; set; }
        public List<AndroidDirectoryInfo> ChildDirectories { get; set; }
        public List<AndroidFileInfo> ChildFiles { get; set; }
    }

    public class AdbService
    {
        private readonly DeviceBaseInfo _info;

        public AdbService(DeviceBaseInfo info)
        {
            _info = info;
        }

        /// <summary>ADB works only with a phone that is there and has allowed this computer.</summary>
        private bool Online
        {
            get { return Present && (string)DeviceBaseInfo.ReadJson(_info.Folder)["Status"] == DeviceStatus.Authorized_Connect.ToString(); }
        }

        private bool Present
        {
            get { return _info != null && Directory.Exists(_info.Folder); }
        }

        private string LocalPath(string devicePath)
        {
            return Path.Combine(_info.Folder, devicePath.Trim('/').Replace('/', Path.DirectorySeparatorChar));
        }

        private string ApkFolder(string packageName)
        {
            return LocalPath("/data/app/" + packageName);
        }

        /// <summary>Shows the phone's "Allow USB debugging?" prompt again; the phone folder's owner answers it.</summary>
        public AdbSdkError AdbAuthenticateShow()
        {
            return Present ? AdbSdkError.AdbSdkSucceed : AdbSdkError.AdbSdkDeviceNotFound;
        }

        public AdbSdkError AdbCheckPackageApkExist(string packageName, ref bool exists)
        {
            if (!Online)
            {
                return AdbSdkError.AdbSdkDeviceNotFound;
            }
            exists = File.Exists(Path.Combine(ApkFolder(packageName), "base.apk"));
            return AdbSdkError.AdbSdkSucceed;
        }

        /// <summary>The size of a device folder or file as "du -h" prints it, e.g. 4.4K, 120M, 2.5G.</summary>
        public AdbSdkError AdbGetTargetDirectorySize(string remotePath, out string size)
        {
            size = string.Empty;
            if (!Online)
            {
                return AdbSdkError.AdbSdkDeviceNotFound;
            }
            string path = LocalPath(remotePath);
            var folder = new DirectoryInfo(path);
            if (!folder.Exists && !File.Exists(path))
            {
                return AdbSdkError.AdbSdkFileNotExist;
            }
            double bytes = folder.Exists ? folder.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : new FileInfo(path).Length;
            string unit = "K";
            double value = bytes / 1024;
            if (value >= 1024)
            {
                value /= 1024;
                unit = "M";
            }
            if (value >= 1024)
            {
                value /= 1024;
                unit = "G";
            }
            size = (value < 10 ? value.ToString("0.0", CultureInfo.InvariantCulture) : Math.Round(value).ToString(CultureInfo.InvariantCulture)) + unit;
            return AdbSdkError.AdbSdkSucceed;
        }

        /// <summary>Lists a device folder; entries are named by their device paths.</summary>
        public AdbSdkError AdbGetTargetDirectoryInfo(string remotePath, bool onlyCurrentLevel, bool withFiles, out AndroidDirectoryInfo info)
        {
            info = null;
            if (!Online)
            {
                return AdbSdkError.AdbSdkDeviceNotFound;
            }
            if (!Directory.Exists(LocalPath(remotePath)))
            {
                return AdbSdkError.AdbSdkFileNotExist;
            }
            info = ListDirectory(remotePath.TrimEnd('/'), !onlyCurrentLevel, withFiles);
            return AdbSdkError.AdbSdkSucceed;
        }

        private AndroidDirectoryInfo ListDirectory(string remotePath, bool recursive, bool withFiles)
        {
            var folder = new DirectoryInfo(LocalPath(remotePath));
            var info = new AndroidDirectoryInfo { Name = remotePath };
            var directories = folder.GetDirectories().OrderBy(d => d.Name).ToList();
            if (directories.Count > 0)
            {
                info.ChildDirectories = directories.Select(d => recursive ? ListDirectory(remotePath + "/" + d.Name, true, withFiles) : new AndroidDirectoryInfo { Name = remotePath + "/" + d.Name }).ToList();
            }
            var files = folder.GetFiles().OrderBy(f => f.Name).ToList();
            if (withFiles && files.Count > 0)
            {
                info.ChildFiles = files.Select(f => new AndroidFileInfo { Name = remotePath + "/" + f.Name, Time = f.LastWriteTime, Size = f.Length }).ToList();
            }
            return info;
        }

        public AdbSdkError AdbPullFileWithTimeOut(string remotePath, string localPath, int timeout)
        {
            if (!Online)
            {
                return AdbSdkError.AdbSdkDeviceNotFound;
            }
            string source = LocalPath(remotePath);
            if (!File.Exists(source))
            {
                return AdbSdkError.AdbSdkFileNotExist;
            }
            var copy = Task.Run(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
                File.Copy(source, localPath, true);
            });
            try
            {
                return copy.Wait(timeout) ? AdbSdkError.AdbSdkSucceed : AdbSdkError.AdbSdkTimeout;
            }
            catch (AggregateException)
            {
                return AdbSdkError.AdbSdkUnknownError;
            }
        }

        /// <summary>Copies an installed package's APK to a local file.</summary>
        public AdbSdkError AdbPullApk(string packageName, string localPath)
        {
            return AdbPullFileWithTimeOut("/data/app/" + packageName + "/base.apk", localPath, 60000);
        }

        /// <summary>Installs (or replaces) a package from a local APK, unless the phone refuses installs over USB.</summary>
        public AdbSdkError AdbInstallApk(string localApk, string packageName)
        {
            if (!Online)
            {
                return AdbSdkError.AdbSdkDeviceNotFound;
            }
            if (!File.Exists(localApk))
            {
                return AdbSdkError.AdbSdkFileNotExist;
            }
            if ((bool?)DeviceBaseInfo.ReadJson(_info.Folder)["InstallRestricted"] == true)
            {
                return AdbSdkError.AdbSdkInstallUserRestricted;
            }
            Directory.CreateDirectory(ApkFolder(packageName));
            File.Copy(localApk, Path.Combine(ApkFolder(packageName), "base.apk"), true);
            return AdbSdkError.AdbSdkSucceed;
        }

        /// <summary>Takes a package off the phone; with keepData its data folder stays ("pm uninstall -k").</summary>
        public AdbSdkError AdbUninstallApk(string packageName, bool keepData)
        {
            if (!Online)
            {
                return AdbSdkError.AdbSdkDeviceNotFound;
            }
            if (Directory.Exists(ApkFolder(packageName)))
            {
                Directory.Delete(ApkFolder(packageName), true);
            }
            if (!keepData && Directory.Exists(LocalPath("/data/data/" + packageName)))
            {
                Directory.Delete(LocalPath("/data/data/" + packageName), true);
            }
            return AdbSdkError.AdbSdkSucceed;
        }

        /// <summary>
        /// Backs an installed package's data up into localFolder/apps/&lt;package&gt;/db ("adb backup").
        /// A phone with a BackupPassword in device.json gives nothing for another password.
        /// </summary>
        public AdbSdkError AdbBackupApp(string packageName, string password, string localFolder)
        {
            if (!Online)
            {
                return AdbSdkError.AdbSdkDeviceNotFound;
            }
            if (!Directory.Exists(ApkFolder(packageName)))
            {
                return AdbSdkError.AdbSdkFileNotExist;
            }
            var phonePassword = (string)DeviceBaseInfo.ReadJson(_info.Folder)["BackupPassword"];
            if (!string.IsNullOrEmpty(phonePassword) && phonePassword != password)
            {
                return AdbSdkError.AdbSdkBackupPasswordError;
            }
            var target = Directory.CreateDirectory(Path.Combine(localFolder, "apps", packageName, "db"));
            var databases = new DirectoryInfo(LocalPath("/data/data/" + packageName + "/databases"));
            if (databases.Exists)
            {
                foreach (var file in databases.GetFiles())
                {
                    // Written afresh, as a backup makes its files at the time it runs.
                    File.WriteAllBytes(Path.Combine(target.FullName, file.Name), File.ReadAllBytes(file.FullName));
                }
            }
            return AdbSdkError.AdbSdkSucceed;
        }
    }
}
