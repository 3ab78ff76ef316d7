using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using AndroidProc;
using WhatsApp.Manager;
using Xunit;

namespace WhatsApp.Tests
{
    public class ConnectManagerTests
    {
        [Fact]
        public void FollowsOnePhoneThroughItsStatesAndReadsItsMediaSize()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
            var events = new BlockingCollection<string>();
            var culture = CultureInfo.CurrentCulture;
            var manager = ConnectManager.GetInstance();
            manager.DeviceConnectedEvent += (s, e) => events.Add("connected " + e.SerialKey + " " + e.Info.Status);
            manager.DeviceStateChangeEvent += (s, e) => events.Add("changed " + e.SerialKey + " " + e.Info.Status);
            manager.DeviceDisconnectEvent += (s, e) => events.Add("gone " + e.SerialKey + " " + e.Info.Status);
            var phone = new Phone(config, "CM1", "Unauthorized_Connect");
            phone.Put("sdcard/WhatsApp/Media/WhatsApp Images/a.jpg", new string('x', 3 * 1024 * 1024));
            phone.Put("sdcard/WhatsApp/Media/WhatsApp Audio/b.opus", new string('x', 512 * 1024));
            try
            {
                Assert.Equal(0, manager.StartDeviceConnect(false));
                Assert.Equal("connected CM1 Unauthorized_Connect", Next(events));

                new Phone(config, "CM2");
                phone.SetStatus("Authorized_Connect");
                Assert.Equal("changed CM1 Authorized_Connect", Next(events));
                Assert.Equal(DeviceStatus.Authorized_Connect, manager.GetCurrentState());
                Assert.Equal("Maker(X1)", manager.DisplayDevice);
                Assert.Equal((long)(3.5 * 1024 * 1024), manager.GetCurrentWhatsAppMediaSize());
                // A culture whose decimal separator is a comma reads the phone's "3.5M" the same.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal((long)(3.5 * 1024 * 1024), manager.GetCurrentWhatsAppMediaSize());
                CultureInfo.CurrentCulture = culture;

                Directory.Delete(phone.Folder, true);
                Assert.Equal("gone CM1 Unknown_Connect", Next(events));
                Assert.False(events.TryTake(out var other, 1500), other);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                manager.StopDeviceConnect();
                Directory.Delete(Path.Combine(config, "devices"), true);
            }
        }

        private static string Next(BlockingCollection<string> events)
        {
            Assert.True(events.TryTake(out var next, 5000));
            return next;
        }
    }
}
