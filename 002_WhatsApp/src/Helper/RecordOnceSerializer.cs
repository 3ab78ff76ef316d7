using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using WhatsApp.Helper;
using WhatsApp.Models;

namespace RecordOnceSerializer
{
    /// <summary>
    /// Keeps the record-once infos in &lt;app folder&gt;/config/RecordOnceInfos.json, one per phone.
    /// </summary>
    public class RecordOnceSerializerServer
    {
        private static readonly RecordOnceSerializerServer Instance = new RecordOnceSerializerServer();
        private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "RecordOnceInfos.json");

        public static RecordOnceSerializerServer GetWhatsAppSerializerToJsonInstance()
        {
            return Instance;
        }

        public int LoadRecordOnceFileInfos(ref List<RecordOnceInfo> infos)
        {
            lock (Instance)
            {
                infos = JsonFile.Load<RecordOnceInfo>(FilePath);
                return 0;
            }
        }

        /// <summary>Writes the record in place of the one with its SerialNumber.</summary>
        public int WriteRecordOnceFileInfo(RecordOnceInfo info)
        {
            return Write(info, r => r.SerialNumber == info.SerialNumber);
        }

        /// <summary>Writes the record in place of the one with its SerialKey.</summary>
        public int WriteRecordOnceFileInfo_SerialKey(RecordOnceInfo info)
        {
            return Write(info, r => r.SerialKey == info.SerialKey);
        }

        private int Write(RecordOnceInfo info, Predicate<RecordOnceInfo> sameRecord)
        {
            // Both keys hold the phone's serial, so a record written under one is found under the other.
            info.SerialKey = info.SerialKey ?? info.SerialNumber;
            info.SerialNumber = info.SerialNumber ?? info.SerialKey;
            lock (Instance)
            {
                JsonFile.Replace(FilePath, sameRecord, info);
                return 0;
            }
        }
    }
}

namespace BackupFileInfoSerializer
{
    /// <summary>
    /// Keeps the completed backups in &lt;app folder&gt;/config/BackupFileInfos.json.
    /// </summary>
    public class BackupFileInfoSerializerServer : WhatsApp.Helper.IWhatsAppSerializerToJson
    {
        private static readonly BackupFileInfoSerializerServer Instance = new BackupFileInfoSerializerServer();
        private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "BackupFileInfos.json");

        public static WhatsApp.Helper.IWhatsAppSerializerToJson GetWhatsAppSerializerToJsonInstance()
        {
            return Instance;
        }

        public int LoadBackupFileInfos(ref List<BackupFileInfo> infos)
        {
            lock (Instance)
            {
                infos = JsonFile.Load<BackupFileInfo>(FilePath);
                return 0;
            }
        }

        /// <summary>Writes the record in place of the one with its Path.</summary>
        public int WriteBackupFileInfo(BackupFileInfo info)
        {
            lock (Instance)
            {
                JsonFile.Replace(FilePath, i => i.Path == info.Path, info);
                return 0;
            }
        }

        public int DeleteBackupFileInfo(BackupFileInfo info)
        {
            lock (Instance)
            {
                JsonFile.Replace<BackupFileInfo>(FilePath, i => i.Path == info.Path, null);
                return 0;
            }
        }
    }
}

namespace WhatsApp.Helper
{
    /// <summary>A list kept as a JSON file; a missing or unreadable file is an empty list.</summary>
    internal static class JsonFile
    {
        public static List<T> Load<T>(string path)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) ?? new List<T>();
            }
            catch (Exception)
            {
                return new List<T>();
            }
        }

        /// <summary>Drops the items that match and adds item in their place (none when it is null).</summary>
        public static void Replace<T>(string path, Predicate<T> match, T item) where T : class
        {
            var items = Load<T>(path);
            items.RemoveAll(match);
            if (item != null)
            {
                items.Add(item);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(items, Formatting.Indented));
        }
    }
}
