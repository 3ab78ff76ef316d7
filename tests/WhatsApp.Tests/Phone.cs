using System;
using System.IO;
using System.Threading;
using AndroidProc;
using Xunit;

namespace WhatsApp.Tests
{
    /// <summary>A stand-in phone: a folder under a config folder's devices/, as the README lays it out.</summary>
    internal sealed class Phone
    {
        public Phone(string configFolder, string serial, string status = "Authorized_Connect", string extra = "")
        {
            Folder = Path.Combine(configFolder, "devices", serial);
            Directory.CreateDirectory(Folder);
            SetStatus(status, extra);
        }

        public string Folder { get; }

        public void SetStatus(string status, string extra = "")
        {
            File.WriteAllText(Path.Combine(Folder, "device.json"),
                "{ \"Manufacture\": \"Maker\", \"Model\": \"X1\", \"OSVersion\": \"9\", \"Status\": \"" + status + "\"" + extra + " }");
        }

        public string Put(string devicePath, string text = "x")
        {
            string path = Path.Combine(Folder, devicePath.Trim('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static string NewConfigFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "wa-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Watches the config folder with the device layer and returns the first phone it reports.</summary>
        public static DeviceBaseInfo Connect(string configFolder)
        {
            var manager = new DeviceManager();
            var service = new ConnectionService(manager);
            DeviceBaseInfo info = null;
            using (var connected = new ManualResetEventSlim())
            {
                manager.DeviceConnectedEvent += (s, e) => { info = e.Info; connected.Set(); };
                service.Init(configFolder, "", "");
                service.Start();
                Assert.True(connected.Wait(10000));
                service.Stop();
            }
            return info;
        }
    }
}
