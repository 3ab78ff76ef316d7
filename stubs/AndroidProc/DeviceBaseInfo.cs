// Stand-in for the phone and ADB library (AndroidProc): what a phone folder's device.json says
// about the phone, and the device events.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace AndroidProc
{
    public enum DeviceStatus
    {
        Unknown_Connect = 0,
        mtpConnect,
        Adb_Connect,
        Unauthorized_Connect,
        Authorized_Connect,
        Offline_Connect
    }

    public class DeviceBaseInfo
    {
        public string Serial { get; internal set; }
        public DeviceStatus Status { get; internal set; }
        public string Manufacture { get; internal set; }
        public string Model { get; internal set; }
        public string OSVersion { get; internal set; }

        /// <summary>The phone's folder: device paths are relative to it.</summary>
        internal string Folder { get; set; }

        internal static DeviceBaseInfo Read(string folder)
        {
            var info = new DeviceBaseInfo { Folder = folder, Serial = Path.GetFileName(folder) };
            var json = ReadJson(folder);
            info.Manufacture = (string)json["Manufacture"];
            info.Model = (string)json["Model"];
            info.OSVersion = (string)json["OSVersion"];
            DeviceStatus status;
            info.Status = Enum.TryParse((string)json["Status"], out status) ? status : DeviceStatus.Unknown_Connect;
            return info;
        }

        internal static JObject ReadJson(string folder)
        {
            try
            {
                return JObject.Parse(File.ReadAllText(Path.Combine(folder, "device.json")));
            }
            catch (Exception)
            {
                // A phone whose device.json is missing or half written reads as unknown.
                return new JObject();
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}({2}) Android {3} {4}", Serial, Manufacture, Model, OSVersion, Status);
        }
    }

    public class DeviceBaseInfoEventArgs : EventArgs
    {
        public DeviceBaseInfo Info { get; internal set; }
        public string SerialKey { get; internal set; }
    }

    public delegate void DeviceConnectedEventHandler(object sender, DeviceBaseInfoEventArgs args);

    public delegate void DeviceStatusChangedEventHandler(object sender, DeviceBaseInfoEventArgs args);

    public delegate void DeviceDisconnectedEventHandler(object sender, DeviceBaseInfoEventArgs args);
}
