// Stand-in for the phone and ADB library (AndroidProc): watches the devices folder about once a
// second and raises the device events as phone folders come, change status and go.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace AndroidProc
{
    public interface IDeviceManager
    {
        event DeviceConnectedEventHandler DeviceConnectedEvent;
        event DeviceStatusChangedEventHandler DeviceStatusChangedEvent;
        event DeviceDisconnectedEventHandler DeviceDisconnectedEvent;
    }

    public class DeviceManager : IDeviceManager
    {
        private readonly Dictionary<string, DeviceBaseInfo> _devices = new Dictionary<string, DeviceBaseInfo>();
        private readonly object _lock = new object();
        private Timer _timer;

        public event DeviceConnectedEventHandler DeviceConnectedEvent;
        public event DeviceStatusChangedEventHandler DeviceStatusChangedEvent;
        public event DeviceDisconnectedEventHandler DeviceDisconnectedEvent;

        internal string DevicesFolder { get; set; }

        /// <summary>
        /// Starts (or restarts) the watching; the phones present are reported afresh at the first look,
        /// three seconds later, as ADB's own start takes a few seconds.
        /// </summary>
        internal void Start()
        {
            lock (_lock)
            {
                _devices.Clear();
                if (_timer == null)
                {
                    _timer = new Timer(_ => Scan());
                }
                _timer.Change(3000, 1000);
            }
        }

        internal void Stop()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
                _devices.Clear();
            }
        }

        private void Scan()
        {
            if (!Monitor.TryEnter(_lock))
            {
                return;
            }
            try
            {
                var folders = Directory.Exists(DevicesFolder) ? Directory.GetDirectories(DevicesFolder) : new string[0];
                foreach (var folder in folders)
                {
                    var info = DeviceBaseInfo.Read(folder);
                    DeviceBaseInfo known;
                    if (!_devices.TryGetValue(info.Serial, out known))
                    {
                        _devices[info.Serial] = info;
                        DeviceConnectedEvent?.Invoke(this, new DeviceBaseInfoEventArgs { Info = info, SerialKey = info.Serial });
                    }
                    else if (known.Status != info.Status)
                    {
                        _devices[info.Serial] = info;
                        DeviceStatusChangedEvent?.Invoke(this, new DeviceBaseInfoEventArgs { Info = info, SerialKey = info.Serial });
                    }
                }
                foreach (var serial in _devices.Keys.Except(folders.Select(Path.GetFileName)).ToList())
                {
                    var info = _devices[serial];
                    _devices.Remove(serial);
                    info.Status = DeviceStatus.Unknown_Connect;
                    DeviceDisconnectedEvent?.Invoke(this, new DeviceBaseInfoEventArgs { Info = info, SerialKey = serial });
                }
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }
    }

    public class ConnectionService
    {
        private readonly DeviceManager _deviceManager;

        public ConnectionService(IDeviceManager deviceManager)
        {
            _deviceManager = (DeviceManager)deviceManager;
        }

        /// <summary>The phones are the folders of &lt;configFolder&gt;/devices; the other two folders are ADB's own.</summary>
        public void Init(string configFolder, string resourceFolder, string adbFolder)
        {
            _deviceManager.DevicesFolder = Path.Combine(configFolder, "devices");
        }

        public int Start(bool flg)
        {
            return Start();
        }

        public int Start()
        {
            _deviceManager.Start();
            return 0;
        }

        public void Stop()
        {
            _deviceManager.Stop();
        }
    }
}
