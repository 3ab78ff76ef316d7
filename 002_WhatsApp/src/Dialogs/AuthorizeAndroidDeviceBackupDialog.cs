using System;
using System.Windows;
using System.Windows.Threading;
using WhatsApp.Helper;
using System.ComponentModel;
using System.Windows.Controls;

namespace WhatsApp.Dialogs
{
    /// <summary>
    /// AuthorizeAndroidDeviceBackupDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorizeAndroidDeviceBackupDialog : BaseDialogEx
    {
        private NSAndroidWhatsAppBackupAndRestore.AndroidWhatsAppBackupAndRestore _AndroidWhatsAppBackupInstance;
        private Button _BtnShowAgain;
        private string _ShowAgainTips = string.Empty;
        private DispatcherTimer _ShowAgainTimer;
        private int _TimeElapse;

        /// <summary>
        /// The language dictionary is loaded before any text is read. A null backup instance is
        /// accepted here; the show-again click then only logs and returns.
        /// </summary>
        public AuthorizeAndroidDeviceBackupDialog(NSAndroidWhatsAppBackupAndRestore.AndroidWhatsAppBackupAndRestore AndroidWhatsAppBackupInstance)
        {
            InitializeComponent();
            OnLanguageChanged(LanguageHelper.CurrentLanguageName);
            _AndroidWhatsAppBackupInstance = AndroidWhatsAppBackupInstance;
        }

        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        /// <summary>
        /// ModernWindowClosing must run first. It asks for confirmation and sets DialogResult,
        /// which the check below reads, so the event is sent only for a confirmed stop.
        /// </summary>
        private void ModernWindow_Closing(object sender, CancelEventArgs e)
        {
            ModernWindowClosing(sender, e);

            if (DialogResult == true)
            {
                Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "StopScanning", "CloseBackup");
            }
        }

        /// <summary>
        /// Stops and drops the countdown timer so that no further tick touches the button after the
        /// window has gone.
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

        private void ShowAgain_Click(object sender, RoutedEventArgs e)
        {
            if (null == _AndroidWhatsAppBackupInstance)
            {
                var exmessage = string.Format("this.AuthorizeAndroidDeviceBackupDialog is null.");
                LogHelper.WriteLog("AuthorizeAndroidDeviceBackupDialog.ShowAgain_Click", exmessage);
                return;
            }

            _AndroidWhatsAppBackupInstance.RedisplayBackup();

            // The timer exists only after the button's Loaded handler has run. Before that, the
            // prompt is re-shown without a new countdown.
            if (null != _ShowAgainTimer)
            {
                _TimeElapse = 5;
                _BtnShowAgain.IsEnabled = false;
                _BtnShowAgain.Content = string.Format(_ShowAgainTips, _TimeElapse);
                _ShowAgainTimer.Start();
            }
        }

        /// <summary>
        /// Countdown: the button stays disabled and shows 5, 4, 3, 2, 1 through the format string.
        /// At 0 it shows the ready text and is enabled. The timer is created once, and later Loaded
        /// events only reset and restart it.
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

                        // The count is reset to 5 before every Start and the timer stops at
                        // exactly 0, so it never goes negative.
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

        /// <summary>
        /// _ShowAgainTips is a format string whose {0} takes the seconds left.
        /// </summary>
        private void Initialize()
        {
            _ShowAgainTips = GetRDString("Authorize_AndroidDevice_InstallApp_view_show_again_elapse_tip");
        }
    }
}
