/*
 * Watches ConnectManager device events while the not-recognized page, or a page reached from it,
 * is current. It routes the frame to the guide, authorization, install-via or connected page
 * according to device state. Two one-shot 2 s timers guarded by debounceLock delay some reactions:
 * an Unknown_Connect disconnect returns to this page, and falling back to MTP shows the guide
 * again. A per-second counter measures the wait until the first connect or state event.
 * ReportFindDevice and ReportCanConnectDevice send each milestone once per device serial, keeping
 * flags through RecordOnceSerializer.
 */
using AndroidProc;
using System;
using System.Windows.Input;
using TS.UI.Controls;
using TS.UI.Presentations;
using WhatsApp.Helper;
using WhatsApp.Manager;
using WhatsApp.Protocols;
using WhatsApp.Views;
using WhatsApp.Models;
using System.Collections.Generic;

namespace WhatsApp.ViewModels
{
    public class UnConnectedViewModel : BaseViewModel
    {
        /// <summary>
        /// Guards TimerDebounce and TimerShowAgain. Both are created and cleared by the event
        /// handlers and by the timers' own Elapsed callbacks, which run on pool threads.
        /// </summary>
        readonly Object debounceLock = new object();

        /// <summary>
        /// TimerDebounce is the pending return to this page after a disconnect, and TimerShowAgain
        /// the pending return to the guide; each is null when nothing is pending. TimerCount ticks
        /// once a second.
        /// </summary>
        System.Timers.Timer TimerDebounce = null;
        System.Timers.Timer TimerShowAgain = null;
        System.Timers.Timer TimerCount = null;

        /// <summary>
        /// Seconds counted by TimerCount; the connect and state handlers log it as the connect
        /// time.
        /// </summary>
        int timeCount = 0;

        /// <summary>
        /// The model that follows the device events; a later visit to this page takes them over.
        /// </summary>
        static UnConnectedViewModel following = null;

        private ModernFrame _Frame;
        private BaseView baseView = null;


        #region 重写基类
        /// <summary>
        /// Handlers are added on every activation and stay while the later pages are shown; the
        /// model of an earlier visit removes its own and stops its counter.
        /// </summary>
        public override void OnActive()
        {
            Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "UnRecognizeDevicePage", "");

            // The swap happens before the earlier model is unsubscribed. If the same model is
            // activated again, previous is this, so it removes and re-adds its own handlers
            // instead of subscribing twice.
            UnConnectedViewModel previous = following;
            following = this;
            if (previous != null)
            {
                ConnectManager.GetInstance().DeviceConnectedEvent -= previous.DeviceManager_DeviceConnectedEvent;
                ConnectManager.GetInstance().DeviceStateChangeEvent -= previous.DeviceManager_DeviceStatusChangedEvent;
                ConnectManager.GetInstance().DeviceDisconnectEvent -= previous.DeviceManager_DeviceDisconnectedEvent;
                previous.TimerCount?.Close();
            }
            ConnectManager.GetInstance().DeviceConnectedEvent += new DeviceConnectedEventHandler(DeviceManager_DeviceConnectedEvent);
            ConnectManager.GetInstance().DeviceStateChangeEvent += new DeviceStatusChangedEventHandler(DeviceManager_DeviceStatusChangedEvent);
            ConnectManager.GetInstance().DeviceDisconnectEvent += new DeviceDisconnectedEventHandler(DeviceManager_DeviceDisconnectedEvent);

            // Each activation starts a fresh 1 s counter whose Elapsed handler only increments
            // timeCount.
            TimerCount = new System.Timers.Timer(1000);
            TimerCount.Elapsed += (x, y) =>
             {
                 timeCount++;
             };
            TimerCount.AutoReset = true;
            TimerCount.Enabled = true;
            TimerCount.Start();

            base.OnActive();
        }

        public override bool OnClosing()
        {
            return base.OnClosing();
        }

        public override void OnDeactive()
        {
            base.OnDeactive();
        }
        public override void OnViewLoad(object view)
        {
            _Frame = (view as ModernFrame);
            baseView = ((view as ModernFrame)).Content as BaseView;
            base.OnViewLoad(view);
        }
        #endregion

        public RelayCommand StartCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Opens the guide at once, without waiting for a device event.
                    NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/USBDebugGuideView.xaml", this._Frame);

                });
            }
        }

        #region Device change event handler
        private void DeviceManager_DeviceConnectedEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            // The first connect or state event logs the count and stops the counter. Later events
            // find TimerCount null and log the frozen count.
            LogHelper.WriteLog("Connected Times:", timeCount.ToString() + "s");
            if (TimerCount != null)
            {
                TimerCount.Stop();
                TimerCount.Close();
                TimerCount = null;
            }

            string strAipStatus = string.Format("{0}", args.Info.Status.ToString());
            LogHelper.WriteLog("UnConnectedViewModel.DeviceManager_DeviceConnectedEvent", strAipStatus);

            var type = args.Info.Status;
            var status = ConnectManager.GetInstance().GetCurrentState();

            // The null test outside the lock skips locking when no return is pending. It is
            // repeated inside because the timer's callback can clear the field concurrently.
            if (this.TimerDebounce != null)
            {
                lock (debounceLock)
                {
                    if (this.TimerDebounce != null)
                    {
                        this.TimerDebounce.Stop();
                        this.TimerDebounce.Close();
                        this.TimerDebounce = null;
                    }
                }
            }
            // This event routes the page itself, so a pending show-again of the guide is dropped.
            StopShowAgainTimer();
            // Routing uses the event's own status: MTP opens the guide, Unauthorized_Connect the
            // authorization page, and Authorized_Connect the install-via or connected page.
            // Offline_Connect is only reported, and any other status does nothing beyond the
            // cancelling above.
            if (args.Info.Status == AndroidProc.DeviceStatus.mtpConnect)
            {
                Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess",
                    "FindDevice", "");
                ReportFindDevice(args);

                // Navigation goes through DispatcherHelper.CheckBeginInvokeOnUI so it runs on the
                // UI dispatcher; timer callbacks run on pool threads, and device events may as
                // well.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/USBDebugGuideView.xaml", this._Frame);
                });
            }
            else if (args.Info.Status == AndroidProc.DeviceStatus.Unauthorized_Connect)
            {
                Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess",
                    "DeviceOpenUSB", "");
                ReportFindDevice(args);
                ReportCanConnectDevice(args);

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/AuthorizeView.xaml", this._Frame);
                });
            }
            else if (args.Info.Status == AndroidProc.DeviceStatus.Authorized_Connect)
            {
                Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess",
                     "DeviceHasAuthoritySuccess001", "");
                ReportFindDevice(args);
                ReportCanConnectDevice(args);

                // The lowercased manufacturer is compared with one brand key. Devices of that
                // brand first pass through InstallViaView, whose command then continues to the
                // connected view.
                if (ConnectManager.GetInstance().GetCurrentInfo().Manufacture.ToLower() == "xiaomi")
                {
                    Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess",
                        "XiaoMiOpenInstallviaUSB", "");
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/InstallViaView.xaml", this._Frame);
                    });
                }
                else
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/ConnectedView.xaml", this._Frame);
                    });
                }
            }
            else if (args.Info.Status == AndroidProc.DeviceStatus.Offline_Connect)
            {
                // An offline device counts as found and recognized, but the page stays until a
                // state change arrives.
                ReportFindDevice(args);
                ReportCanConnectDevice(args);
            }
        }

        private void DeviceManager_DeviceDisconnectedEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            string strDisconnectStatus = String.Format("UnConnectedViewModel.DeviceManager_DeviceDisconnectedEvent status is {0}", args.Info.Status.ToString());
            LogHelper.WriteLog("UnConnectedViewModel", strDisconnectStatus);

            var status = args.Info.Status;
            // Only an Unknown_Connect disconnect starts the return wait; any other status is just
            // logged.
            if (status == AndroidProc.DeviceStatus.Unknown_Connect)
            {
                lock (debounceLock)
                {
                    // The timer is created once and reused. Stop then Start restarts the full 2 s,
                    // so a disconnect at 0 s and another at 1.5 s return at 3.5 s, unless a
                    // connect event cancels the wait first.
                    if (this.TimerDebounce == null)
                    {
                        this.TimerDebounce = new System.Timers.Timer(2000);
                        this.TimerDebounce.AutoReset = false;
                        this.TimerDebounce.Elapsed += (o, e) =>
                        {
                            lock (debounceLock)
                            {
                                // A connect event may have cleared the timer, or put a new one in
                                // its place, after Elapsed was already queued.
                                if (TimerDebounce != o)
                                {
                                    return;
                                }

                                // The field is cleared before navigating, so a later disconnect
                                // builds a new timer.
                                this.TimerDebounce.Stop();
                                this.TimerDebounce.Close();
                                this.TimerDebounce = null;
                            }

                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/UnConnectedView.xaml", this._Frame);
                            });
                        };
                    }
                    this.TimerDebounce.Stop();
                    this.TimerDebounce.Start();
                }
            }
        }

        private void DeviceManager_DeviceStatusChangedEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            LogHelper.WriteLog("Connected Times:", timeCount.ToString() + "s");
            if (TimerCount != null)
            {
                TimerCount.Stop();
                TimerCount.Close();
                TimerCount = null;
            }

            // This handler routes on ConnectManager's current state rather than args.Info.Status;
            // args only feeds the reports.
            var curDeviceStatus = ConnectManager.GetInstance().GetCurrentState();
            LogHelper.WriteLog("GetCurrentState:",curDeviceStatus.ToString() + ";args.Info.Status:" + args.Info.Status.ToString());

            // Falling back to MTP waits 2 s before showing the guide again. A repeat event
            // restarts the wait, and moving to Unauthorized_Connect or Authorized_Connect in the
            // meantime cancels it.
            if (curDeviceStatus == DeviceStatus.mtpConnect)
            {
                LogHelper.WriteLog("UnConnectedViewModel.DeviceManager_DeviceStatusChangedEvent", "MtpConnect");
                lock (debounceLock)
                {
                    if (this.TimerShowAgain == null)
                    {
                        // Same pattern as the disconnect wait. For example, MTP at 0 s shows the
                        // guide at 2 s, but Unauthorized_Connect at 1 s cancels that and opens the
                        // authorization page.
                        this.TimerShowAgain = new System.Timers.Timer(2000);
                        this.TimerShowAgain.AutoReset = false;
                        this.TimerShowAgain.Elapsed += (o, e) =>
                        {
                            lock (debounceLock)
                            {
                                if (TimerShowAgain != o)
                                {
                                    return;
                                }

                                this.TimerShowAgain.Stop();
                                this.TimerShowAgain.Close();
                                this.TimerShowAgain = null;
                            }

                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/USBDebugGuideView.xaml", this._Frame);
                            });
                        };
                    }
                    this.TimerShowAgain.Stop();
                    this.TimerShowAgain.Start();
                }
            }
            else if (curDeviceStatus == DeviceStatus.Adb_Connect)
            {
                // Only logged; a pending show-again keeps running.
                LogHelper.WriteLog("UnConnectedViewModel.DeviceManager_DeviceStatusChangedEvent", "AdbConnect");
            }
            else if (curDeviceStatus == DeviceStatus.Unauthorized_Connect)
            {
                LogHelper.WriteLog("UnConnectedViewModel.DeviceManager_DeviceStatusChangedEvent", "UnauthoredConnect");
                ReportCanConnectDevice(args);

                StopShowAgainTimer();
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/AuthorizeView.xaml", this._Frame);
                });
            }
            else if (curDeviceStatus == DeviceStatus.Authorized_Connect)
            {
                LogHelper.WriteLog("UnConnectedViewModel.DeviceManager_DeviceStatusChangedEvent", "AuthoredConnect");

                ReportCanConnectDevice(args);

                StopShowAgainTimer();

                // Same one-brand routing as the connect handler.
                if (ConnectManager.GetInstance().GetCurrentInfo().Manufacture.ToLower() == "xiaomi")
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/InstallViaView.xaml", this._Frame);
                    });
                }
                else
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/ConnectedView.xaml", this._Frame);
                    });
                }
            }
            else if (curDeviceStatus == DeviceStatus.Offline_Connect)
            {
                LogHelper.WriteLog("UnConnectedViewModel.DeviceManager_DeviceStatusChangedEvent", "OfflineConnect");
                // Only reported; a pending show-again is not cancelled here.
                ReportCanConnectDevice(args);
            }
        }

        /// <summary>
        /// Cancels a pending show-again of the guide. The check is repeated inside the lock
        /// because the timer's own callback can clear it concurrently.
        /// </summary>
        private void StopShowAgainTimer()
        {
            if (this.TimerShowAgain != null)
            {
                lock (debounceLock)
                {
                    if (this.TimerShowAgain != null)
                    {
                        this.TimerShowAgain.Stop();
                        this.TimerShowAgain.Close();
                        this.TimerShowAgain = null;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Loads every stored record, finds the one whose SerialKey matches the event, and reports
        /// FindDevice001 only when that record is missing or its FindDevice flag is false. It then
        /// writes the record with the flag set, so the report is sent once per serial for as long
        /// as the stored record lasts. Loading happens outside the try; report and write failures
        /// are only logged.
        /// </summary>
        private void ReportFindDevice(DeviceBaseInfoEventArgs args)
        {
            RecordOnceInfo onceInfo = null;
            List<RecordOnceInfo> onceInfos = new List<RecordOnceInfo>();
            RecordOnceSerializer.RecordOnceSerializerServer.GetWhatsAppSerializerToJsonInstance().LoadRecordOnceFileInfos(ref onceInfos);

            foreach (var item in onceInfos)
            {
                if (item.SerialKey.Equals(args.SerialKey))
                {
                    onceInfo = item;
                    break;
                }
            }
            try
            {
                // && binds tighter than ||, so this reads: a record was found but not yet flagged,
                // or no record exists.
                if (onceInfo != null && onceInfo.FindDevice == false || (onceInfo == null))
                {
                    Protocols.Protocols.SendRequestGA("WhatsAppConnectRate", "FindDevice001", "");

                    if (onceInfo == null)
                    {
                        onceInfo = new RecordOnceInfo();
                        onceInfo.SerialKey = args.SerialKey;
                    }

                    onceInfo.FindDevice = true;
                    if (onceInfo != null)
                    {
                        RecordOnceSerializer.RecordOnceSerializerServer.GetWhatsAppSerializerToJsonInstance().WriteRecordOnceFileInfo_SerialKey(onceInfo);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("UnConnectedViewModel.ReportFindDevice {0}", e.Message);
            }
        }

        /// <summary>
        /// Same once-per-serial pattern as ReportFindDevice, using the separate CanConnect flag. It
        /// reloads the records itself, so after ReportFindDevice writes a new record for serial S,
        /// this call finds S with CanConnect false, reports, and sets the flag.
        /// </summary>
        private void ReportCanConnectDevice(DeviceBaseInfoEventArgs args)
        {
            RecordOnceInfo onceInfo = null;
            List<RecordOnceInfo> onceInfos = new List<RecordOnceInfo>();
            RecordOnceSerializer.RecordOnceSerializerServer.GetWhatsAppSerializerToJsonInstance().LoadRecordOnceFileInfos(ref onceInfos);

            foreach (var item in onceInfos)
            {
                if (item.SerialKey.Equals(args.SerialKey))
                {
                    onceInfo = item;
                    break;
                }
            }
            try
            {
                // As in ReportFindDevice, this reads: a record was found without CanConnect, or no
                // record exists.
                if (onceInfo != null && onceInfo.CanConnect == false || (onceInfo == null))
                {
                    Protocols.Protocols.SendRequestGA("WhatsAppConnectRate", "RecongizedDevice001", "");

                    if (onceInfo == null)
                    {
                        onceInfo = new RecordOnceInfo();
                        onceInfo.SerialKey = args.SerialKey;
                    }

                    onceInfo.CanConnect = true;
                    if (onceInfo != null)
                    {
                        RecordOnceSerializer.RecordOnceSerializerServer.GetWhatsAppSerializerToJsonInstance().WriteRecordOnceFileInfo_SerialKey(onceInfo);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("UnConnectedViewModel.ReportCanConnectDevice {0}", e.Message);
            }
        }


    }
}
