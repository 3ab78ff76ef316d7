using System;
using System.Windows;
using System.Windows.Threading;
using WhatsApp.Helper;
using System.ComponentModel;
using System.Windows.Controls;

namespace WhatsApp.Dialogs
{
    /// <summary>
    /// AuthorizeAndroidDeviceInstallApkDlg.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorizeAndroidDeviceInstallApkDlg : BaseDialogEx
    {
        private AndroidProc.DeviceBaseInfo _deviceBaseInfo;
        private NSAndroidWhatsAppBackupAndRestore.AndroidWhatsAppBackupAndRestore _AndroidWhatsAppBackupInstance;
        private Button _BtnShowAgain;
        private string _ShowAgainTips = string.Empty;
        private DispatcherTimer _ShowAgainTimer;
        private int _TimeElapse;

        /// <summary>
        /// Both arguments may be null. A null device info leaves the XAML default guide in place
        /// and is reported as "other" on close.
        /// </summary>
        public AuthorizeAndroidDeviceInstallApkDlg(AndroidProc.DeviceBaseInfo deviceBaseInfo, NSAndroidWhatsAppBackupAndRestore.AndroidWhatsAppBackupAndRestore AndroidWhatsAppBackupInstance)
        {
            InitializeComponent();
            OnLanguageChanged(LanguageHelper.CurrentLanguageName);
            _deviceBaseInfo = deviceBaseInfo;
            _AndroidWhatsAppBackupInstance = AndroidWhatsAppBackupInstance;
        }

        /// <summary>
        /// Picks the guide template by manufacturer, compared in lower case. A missing info or
        /// empty manufacturer returns early and keeps the default template. Any manufacturer not
        /// matched below gets Template_More. TryFindResource yields null when the key is missing,
        /// and the template then becomes null.
        /// </summary>
        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            string DeviceManu = string.Empty;

            if (_deviceBaseInfo == null || string.IsNullOrEmpty(_deviceBaseInfo.Manufacture))
            {
                return;
            }

            DeviceManu = _deviceBaseInfo.Manufacture;

            if (DeviceManu.ToLower().Equals("xiaomi"))
            {
                AndroidDeviceManu.ContentTemplate = (DataTemplate)AndroidDeviceManu.TryFindResource("Template_Mi");
                return;
            }

            if (DeviceManu.ToLower().Equals("oppo"))
            {
                AndroidDeviceManu.ContentTemplate = (DataTemplate)AndroidDeviceManu.TryFindResource("Template_OPPO");
                return;
            }

            AndroidDeviceManu.ContentTemplate = (DataTemplate)AndroidDeviceManu.TryFindResource("Template_More");
        }

        /// <summary>
        /// Reports which manufacturer's install prompt was closed. Only a confirmed stop sets
        /// DialogResult to true. A null manufacturer leaves devicemanu empty, so it falls through
        /// to the "other" event.
        /// </summary>
        private void ModernWindow_Closing(object sender, CancelEventArgs e)
        {
            ModernWindowClosing(sender, e);

            if (DialogResult == true)
            {
                string devicemanu = string.Empty;
                if (_deviceBaseInfo != null && _deviceBaseInfo.Manufacture != null)
                {
                    devicemanu = _deviceBaseInfo.Manufacture;
                }

                if (devicemanu.ToLower().Equals("xiaomi"))
                {
                    WhatsApp.Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "StopScanning", "XiaomiCloseInstallWhatsApp");
                    return;
                }

                if (devicemanu.ToLower().Equals("oppo"))
                {
                    WhatsApp.Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "StopScanning", "OppoCloseInstallWhatsApp");
                    return;
                }

                WhatsApp.Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "StopScanning", "OtherCloseInstallWhatsApp");
            }
        }

        /// <summary>
        /// Stops and drops the countdown timer so that no tick runs after the window has gone.
        /// </summary>
        private void ModernWindow_Closed(object sender, EventArgs e)
        {
            if (null != _ShowAgainTimer)
            {
                _ShowAgainTimer.Stop();
                _ShowAgainTimer.IsEnabled = false;
                _ShowAgainTimer = null;
            }
        }

        /// <summary>
        /// Retries the failed step instead of re-displaying a prompt. No new countdown starts here,
        /// so the button stays enabled after its first countdown ends.
        /// </summary>
        private void ShowAgain_Click(object sender, RoutedEventArgs e)
        {
            if (null == _AndroidWhatsAppBackupInstance)
            {
                var exmessage = string.Format("this._AndroidWhatsAppBackupInstance is null.");
                LogHelper.WriteLog("AuthorizeAndroidDeviceInstallApkDlg.ShowAgain_Click", exmessage);
                return;
            }

            _AndroidWhatsAppBackupInstance.RetryAfterFailed();
        }

        /// <summary>
        /// Countdown: the button is disabled and shows 5, 4, 3, 2, 1 through the format string. At
        /// 0 it shows the ready text and is enabled. The timer is created once and only restarted
        /// on later Loaded events.
        /// </summary>
        private void Btn_Show_Again_Loaded(object sender, RoutedEventArgs e)
        {
            _TimeElapse = 5;
            _BtnShowAgain = sender as Button;
            string _btnTips = string.Empty;
            if (null != _BtnShowAgain)
            {
                _BtnShowAgain.IsEnabled = false;
                _btnTips = string.Format(_ShowAgainTips, _TimeElapse);
                _BtnShowAgain.Content = _btnTips;

                if (null == _ShowAgainTimer)
                {
                    _ShowAgainTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 1, 0) };
                    _ShowAgainTimer.Tick += new EventHandler((a, b) =>
                    {
                        _TimeElapse -= 1;
                        _btnTips = string.Format(_ShowAgainTips, _TimeElapse);
                        _BtnShowAgain.Content = _btnTips;

                        // Stops at exactly 0, which is the only place the timer is stopped while
                        // the window is open.
                        if (0 == _TimeElapse)
                        {
                            _BtnShowAgain.Content = GetRDString("Authorize_AndroidDevice_InstallApp_view_show_again_tip");
                            _BtnShowAgain.IsEnabled = true;
                            _ShowAgainTimer.Stop();
                        }
                    }
               );
                }
                _ShowAgainTimer.Start();
            }
        }

        private void Initialize()
        {

            // The format string's {0} receives the seconds left.
            _ShowAgainTips = GetRDString("Authorize_AndroidDevice_InstallApp_view_show_again_elapse_tip");
        }
    }
}
