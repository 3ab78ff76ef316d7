/*
 * Tracks a single Android device over ADB through one DeviceManager and ConnectionService, and
 * reads the WhatsApp media size on it. Device events pass through the private handlers, which keep
 * the serial key, info and status of the first connected device and re-raise connect, status and
 * disconnect events only for that device. StartDeviceConnect must initialise and start the service
 * before any events arrive, and StopDeviceConnect ends it. DisplayDevice, GetCurrentAdbService and
 * GetCurrentWhatsAppMediaSize all read the cached DeviceBaseInfo.
 */
using System.IO;
using System;
using System.Globalization;
using AndroidProc;
using WhatsApp.Helper;
using System.Windows;
using System.Windows.Threading;
namespace WhatsApp.Manager
{
    public class ConnectManager
    {
        #region CommonVariables
        /// <summary>
        /// All three folders sit under the application's base directory and are passed to
        /// ConnectionService.Init on each start.
        /// </summary>
        public static readonly string AdbFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"TS_Android\adb");

        public static readonly string ConfigFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"config");
        public static readonly string ResourceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"TS_Android");
        //WhatsApp media folder
        public static readonly string WhatsappMedia = "/sdcard/WhatsApp/Media";
        /// <summary>
        /// Static, so they are shared by every ConnectManager and replaced each time the
        /// constructor runs.
        /// </summary>
        private static IDeviceManager deviceManager = null;

        private static ConnectionService connectionService = null;
        #endregion

        #region ClassMembers
        private static ConnectManager Instance = null;

        public event DeviceConnectedEventHandler DeviceConnectedEvent;

        public event DeviceDisconnectedEventHandler DeviceDisconnectEvent;

        public event DeviceStatusChangedEventHandler DeviceStateChangeEvent;

        //choice "SerialKey" because ADB  has only one "SerialKey", while there may be more than one device.
        private string strSerialKey = string.Empty;

        private static readonly object _lock = new object();
        #endregion

        #region Constructors

        /// <summary>
        /// Creates the device manager and service and subscribes the private handlers; GetInstance
        /// calls this once, but constructing directly also rewires the shared static fields.
        /// </summary>
        public ConnectManager()
        {
            deviceManager = new DeviceManager();
            if (deviceManager != null)
            {
                connectionService = new ConnectionService(deviceManager);
                deviceManager.DeviceConnectedEvent += DeviceManager_DeviceConnectedEvent;
                deviceManager.DeviceStatusChangedEvent += DeviceManager_DeviceStatusChangedEvent;
                deviceManager.DeviceDisconnectedEvent += DeviceManager_DeviceDisconnectedEvent;
            }


        }
        #endregion

        #region Instance
        public static ConnectManager GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new ConnectManager();
                    }
                }
            }

            return Instance;
        }
        #endregion

        /// <summary>
        /// Set by the event handlers and SetDeviceInfo; null until the first of these runs, and
        /// after a disconnect it holds the info that event reported.
        /// </summary>
        private DeviceBaseInfo deviceInfo;

        private DeviceStatus deviceStatus;

        /// <summary>
        /// get displayDevice.the format is "manufacture(model)"
        /// </summary>
        public string DisplayDevice
        {
            get
            {
                // Before any device info has been set this gives an empty string rather than
                // failing on null.
                if (deviceInfo != null)
                {
                    return deviceInfo.Manufacture + "(" + deviceInfo.Model + ")";
                }
                return string.Empty;
            }
        }
        public void SetDeviceInfo(DeviceBaseInfo info)
        {
            this.deviceInfo = info;
        }

        private void DeviceManager_DeviceConnectedEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            LogHelper.WriteLog("ConnectManager.DeviceConnectedEvent", "StartConnect");

            //only init one device
            if (strSerialKey == string.Empty)
            {
                // No device is tracked yet, so this one's serial key is claimed; connect events
                // from other serial keys are then ignored until it disconnects.
                strSerialKey = args.SerialKey;
                deviceInfo = args.Info;
                deviceStatus = args.Info.Status;
                if (DeviceConnectedEvent != null)
                {
                    DeviceConnectedEvent(this, args);

                }
            }
            else if (strSerialKey == args.SerialKey)
            {
                //other event just init deviceinfo
                deviceInfo = args.Info;
                deviceStatus = args.Info.Status;
                if (DeviceConnectedEvent != null)
                {

                    DeviceConnectedEvent(this, args);
                }
            }


        }

        private void DeviceManager_DeviceStatusChangedEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            LogHelper.WriteLog("ConnectManager.DeviceStatusChangedEvent", "ConnectStatusChange");
            // The Length test keeps status changes from being forwarded while no device is
            // tracked, even if an event carries an empty serial key.
            if (strSerialKey.Length > 0 && strSerialKey == args.SerialKey)
            {
                deviceInfo = args.Info;
                deviceStatus = args.Info.Status;
                if (DeviceStateChangeEvent != null)
                {

                    DeviceStateChangeEvent(this, args);
                }

            }
        }

        private void DeviceManager_DeviceDisconnectedEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            LogHelper.WriteLog("ConnectManager.DeviceDisconnectedEvent", "DeviceDisconnected");
            if (strSerialKey.Length > 0 && strSerialKey == args.SerialKey)
            {
                //reser the value
                strSerialKey = string.Empty;
                // Clearing the key lets the next connect event of any device be adopted; the info
                // and status still record the disconnected state.
                deviceInfo = args.Info;
                deviceStatus = args.Info.Status;
                if (DeviceDisconnectEvent != null)
                {
                    DeviceDisconnectEvent(this, args);
                }

            }
        }

        //start the connectionManger with output args bool value 
        public int StartDeviceConnect(bool flg)
        {
            int ret = 0;
            try
            {
                // Init runs before every Start, so each call passes the same folders to Init
                // again.
                connectionService.Init(ConfigFolder, ResourceFolder, AdbFolder);
                // Returns Start's own code, or -1 when Init or Start throws; the overload without
                // flg works the same way but calls Start with no argument.
                ret = connectionService.Start(flg);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ConnectManager", "ConnectionService.Start:" + ex.ToString());
                ret = -1;
            }

            return ret;
        }
        //start the connectionManger

        public int StartDeviceConnect()
        {
            int ret = 0;
            try
            {
                connectionService.Init(ConfigFolder, ResourceFolder, AdbFolder);
                ret = connectionService.Start();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ConnectManager", "ConnectionService.Start:" + ex.ToString());
                ret = -1;
            }
            return ret;
        }

        public void StopDeviceConnect()
        {
            try
            {
                // Exceptions are logged and swallowed, so callers get no sign of a failed stop.
                connectionService.Stop();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ConnectionService.Stop", ex.ToString());
            }
        }


        /// <summary>
        ///GetCurrentInfo and GetcurrentState not suggested to use.
        /// </summary>
        /// <returns></returns>
        public DeviceBaseInfo GetCurrentInfo()
        {
            return deviceInfo;
        }

        public DeviceStatus GetCurrentState()
        {
            return deviceStatus;
        }
        /// <summary>
        /// for send adb commond
        /// </summary>
        /// <returns></returns>
        public AdbService GetCurrentAdbService()
        {
            // A new AdbService is built from the cached info on each call; null means no device
            // info has been set yet.
            if (deviceInfo != null)
            {
                return new AdbService(deviceInfo);

            }
            return null;
        }

        public long GetCurrentWhatsAppMediaSize()
        {
            // Fallback of 10 MiB (10 * 1024 * 1024 = 10485760 bytes), returned when the query
            // fails or gives an empty string, or when its size has no G, K or M unit or doesn't
            // parse.
            long ret = 10 * 1024 * 1024;
            AdbService service = new AdbService(deviceInfo);
            //shell du -h /sdcard/whatsapp/media
            //4.4K /sdcard/WhatsApp/Media;
            //to transform to long
            string strsize = string.Empty;
            if (service.AdbGetTargetDirectorySize(WhatsappMedia, out strsize) == AdbSdkError.AdbSdkSucceed && !string.IsNullOrEmpty(strsize))
            {
                // Only the size before the path is read, e.g. "4.4K /sdcard/WhatsApp/Media" gives
                // "4.4K"; it is written with a dot whatever the culture.
                strsize = strsize.Trim().Split(' ', '\t')[0];
                // Units are checked as G, then K, then M, each as a power of 1024; the text from
                // the last unit letter on is removed before parsing.
                if (strsize.Contains("G"))
                {
                    strsize = strsize.Remove(strsize.LastIndexOf("G"));
                    double retsize = 0;
                    if (double.TryParse(strsize, NumberStyles.Float, CultureInfo.InvariantCulture, out retsize))
                    {
                        // For "1.5G": 1.5 * 1024 * 1024 * 1024 = 1610612736 bytes.
                        ret = Convert.ToInt64(retsize * 1024 * 1024 * 1024);
                    }
                }
                else if (strsize.Contains("K"))
                {
                    strsize = strsize.Remove(strsize.LastIndexOf("K"));
                    double retsize = 0;
                    if (double.TryParse(strsize, NumberStyles.Float, CultureInfo.InvariantCulture, out retsize))
                    {
                        // For example "4.4K" becomes "4.4", 4.4 * 1024 = 4505.6, and
                        // Convert.ToInt64 rounds it to 4506 bytes.
                        ret = Convert.ToInt64(retsize * 1024);
                    }
                }
                else if (strsize.Contains("M"))
                {
                    strsize = strsize.Remove(strsize.LastIndexOf("M"));
                    double retsize = 0;
                    if (double.TryParse(strsize, NumberStyles.Float, CultureInfo.InvariantCulture, out retsize))
                    {
                        // For "2M": 2 * 1024 * 1024 = 2097152 bytes.
                        ret = Convert.ToInt64(retsize * 1024 * 1024);
                    }
                }

            }

            return ret;
        }
    }
}
