/*
 * Drives the page shown once an Android device is connected. On activation it caches the current
 * device from ConnectManager and reports its OS version, manufacturer and model.
 * StartBackupCommand decides where a backup begins: it needs an authorized connection, confirms
 * through AdbService that the com.whatsapp package is installed, and checks the registration
 * result. It then either opens the data view directly, when a valid stored database exists for
 * this serial, or opens the backup view after a login warning is confirmed with OK. OnViewLoad
 * must run before the command, because it supplies the frame used for navigation and the view used
 * for text lookups.
 */
using AndroidProc;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TS.UI.Controls;
using TS.UI.Presentations;
using WhatsApp.Controls;
using WhatsApp.Manager;
using WhatsApp.Protocols;
using WhatsApp.Views;
using WhatsApp.Helper;
using WhatsApp.Models;
using System.IO;
using System.IO.Ports;
using TS.UI;
namespace WhatsApp.ViewModels
{
    public class ConnectedViewModel : BaseViewModel
    {
        private string deviceCurrentName = string.Empty;

        public string DeviceCurrentName
        {
            get
            {
                return this.deviceCurrentName;
            }

            set
            {
                this.deviceCurrentName = value;
                this.OnPropertyChanged("DeviceCurrentName");
            }
        }

        private ModernFrame _Frame;
        private WhatsApp.Views.BaseView _baseView = null;

        private AndroidProc.DeviceBaseInfo _deviceBaseInfo = null;
        private ConnectManager _connectManagerInstance = null;

        /// <summary>
        /// Holds the last value passed to the registration callback in StartBackupCommand; as a
        /// field it carries over from one command run to the next.
        /// </summary>
        private bool isRegister;
        /// <summary>
        /// The not-installed warning dialog, kept so OnDeactive can close it if it is still open
        /// when the page is left.
        /// </summary>
        private OkMessageDialogCustom _workPopupDlg;

        public RelayCommand StartBackupCommand
        {
            get
            {
                // A new RelayCommand is built on every read of this property. Its checks run in
                // order, and each failing check returns early and leaves the page where it is.
                return new RelayCommand((p) =>
                {
                    // Backup only starts from an authorized ADB connection; any other state just
                    // logs and leaves the page as it is. With no device cached yet,
                    // CheckInstallWhatsApp looks it up again.
                    if (_deviceBaseInfo != null && _deviceBaseInfo.Status != AndroidProc.DeviceStatus.Authorized_Connect)
                    {
                        LogHelper.WriteLog("ConnectedViewModel.StartBackupCommand this._deviceBaseInfo.Status = {0}", _deviceBaseInfo.Status.ToString());
                        return;
                    }

                    Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "ClickStart", "");

                    // A false result also covers a missing device, an empty serial or a thrown
                    // exception, so all of these show the same not-installed warning.
                    if (!CheckInstallWhatsApp())
                    {
                        Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "BeforeScan", "NoInstallWhatsApp");
                        OkMessageDialogCustom.ShowMessage(_baseView.GetRDString("connected_view_androiddevice_no_install_whatsapp_tip"), softwareName, _baseView.GetRDString("btn_ok"), MessageBoxImage.Warning, out this._workPopupDlg);
                        return;
                    }

                    // The test below reads isRegister after this call returns; this callback is
                    // the only place in the class that sets it.
                    Protocols.Protocols.SendShowRegisterLimitDialogMessage(
                        (IsRegister) =>
                        {
                            isRegister = IsRegister;
                        });

                    if (!isRegister)
                    {
                        Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess",
                            "BeforeScan", "FreeTrialLimit3");
                        return;
                    }

                    // When the daily database flag is set and valid files exist for this serial,
                    // the login dialog is skipped. For example, with BackupDbFolder "B" and serial
                    // "S", the data view opens with BackupMediaPath set to "B\S\Media".
                    if (BackupManager.CompleteEveryDayDbFlag)
                    {
                        // CheckInstallWhatsApp only returns true after finding _deviceBaseInfo
                        // with a non-empty Serial, so Serial is set here.
                        if ((BackupManager.IsHaveValidDbFiles(BackupManager.BackupDbFolder, this._deviceBaseInfo.Serial)))
                        {
                            string strPath = System.IO.Path.Combine(BackupManager.BackupDbFolder, this._deviceBaseInfo.Serial);
                            if (Directory.Exists(strPath))
                            {
                                Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess",
                                "BeforeScan", "NoBackupToShow");
                                BackupManager.BackupMediaPath = System.IO.Path.Combine(strPath, "Media");
                                NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/WhatsAppDataView.xaml", this._Frame);
                                return;
                            }
                        }
                    }

                    string message = _baseView.GetRDString("connected_view_warning_login_whatsapp_tips");
                    string btnText = _baseView.GetRDString("btn_ok");
                    LoginMessageDialog whatsappLoginDlg = null;

                    var retureValue = LoginMessageDialog.ShowMessage(message, softwareName, btnText, MessageBoxImage.Warning, out whatsappLoginDlg);
                    // Any result other than OK ends the command without navigating.
                    if (((TS.UI.Controls.MessageBoxResult)retureValue) != TS.UI.Controls.MessageBoxResult.OK)
                    {
                        return;
                    }

                    Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess",
                            "BeforeScan", "AccountLoginContinue");
                    NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/BackupWhatsAppDataView.xaml", this._Frame);
                }
            );
            }
        }

        public override void OnActive()
        {
            Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess",
                "DeviceConnectSuccess", "");

            // With no current device, DeviceCurrentName keeps whatever value it already had.
            if (ConnectManager.GetInstance().GetCurrentInfo() != null)
            {
                DeviceCurrentName = ConnectManager.GetInstance().DisplayDevice;
            }

            // Initialize runs before base.OnActive, so the device is cached and reported before
            // the base activation.
            Initialize();

            base.OnActive();
        }

        public override bool OnClosing()
        {
            return base.OnClosing();
        }

        public override void OnDeactive()
        {
            // Closes the not-installed warning if it is still open, so it does not outlive the
            // page.
            if (this._workPopupDlg != null)
            {
                this._workPopupDlg.Close();
                this._workPopupDlg = null;
            }
            base.OnDeactive();
        }

        public override void OnViewLoad(object view)
        {
            // view must be a ModernFrame; otherwise the as-cast gives null and reading Content
            // below throws.
            _Frame = (view as ModernFrame);
            _baseView = ((view as ModernFrame)).Content as WhatsApp.Views.BaseView;
            base.OnViewLoad(view);
        }
        private void Initialize()
        {
            _connectManagerInstance = ConnectManager.GetInstance();
            if (_connectManagerInstance != null)
            {
                _deviceBaseInfo = _connectManagerInstance.GetCurrentInfo();
            }

            if (_deviceBaseInfo != null)
            {
                // For example, an OSVersion of "10" is reported as "Android 10".
                string strName = String.Format("Android {0}", _deviceBaseInfo.OSVersion);
                Protocols.Protocols.SendRequestGA("WhatsAppDevice",
                    "DeviceVersion001", strName);

                string deviceBrand = _deviceBaseInfo.Manufacture;
                Protocols.Protocols.SendRequestGA("WhatsAppDevice",
               "DeviceBrand001", deviceBrand);

                string deviceModel = _deviceBaseInfo.Model;
                Protocols.Protocols.SendRequestGA("WhatsAppDevice",
                "DeviceModel001", deviceModel);
            }
        }

        /// <summary>
        /// Returns true only when a device with a serial is known both in the cache and in
        /// ConnectManager, and the ADB package check reports the package as present.
        /// </summary>
        private bool CheckInstallWhatsApp()
        {
            bool is_exist = false;
            AdbService _adbService = null;

            try
            {
                if (_deviceBaseInfo == null)
                {
                    _connectManagerInstance = ConnectManager.GetInstance();
                    if (_connectManagerInstance != null)
                    {
                        _deviceBaseInfo = _connectManagerInstance.GetCurrentInfo();
                    }
                }

                if (_deviceBaseInfo == null || string.IsNullOrEmpty(_deviceBaseInfo.Serial))
                {
                    string message = string.Format("{0}", _deviceBaseInfo);
                    LogHelper.WriteLog("CheckInstallWhatsApp", message);
                    return false;
                }

                _adbService = new AdbService(_deviceBaseInfo);
                if (_adbService == null)
                {
                    LogHelper.WriteLog("ConnectedViewModel.CheckInstallWhatsApp", "_adbService object is null.");
                    return is_exist;
                }

                // The current device is looked up again and must still have a serial; the ADB
                // service above keeps using the cached _deviceBaseInfo.
                DeviceBaseInfo baseInfo = ConnectManager.GetInstance().GetCurrentInfo();
                if (baseInfo == null || String.IsNullOrEmpty(baseInfo.Serial))
                {
                    LogHelper.WriteLog("ConnectedViewModel.CheckInstallWhatsApp", "deviceinfo or deviceinfo.Serial object is null.");
                    return is_exist;
                }

                bool isAppExist = false;
                // A non-zero result is only logged; is_exist still takes the value written through
                // the ref argument.
                int result = (int)_adbService.AdbCheckPackageApkExist("com.whatsapp", ref isAppExist);
                is_exist = isAppExist;
                if (result != 0)
                {
                    string message = string.Format("is_exist is {0}, iResult is {1}.", is_exist, result);
                    LogHelper.WriteLog("ConnectedViewModel.CheckInstallWhatsApp", message);
                }
            }
            catch (Exception)
            {
            }

            // After an exception the method returns whatever is_exist holds, which is false unless
            // the package check had already set it.
            return is_exist;
        }
    }
}
