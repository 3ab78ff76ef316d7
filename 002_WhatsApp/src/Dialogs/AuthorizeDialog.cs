using AndroidProc;
using System;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using WhatsApp.Helper;


namespace WhatsApp.Dialogs
{
    /// <summary>
    /// AuthorizeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorizeDialog : BaseDialogEx
    {
        AdbService _adbService;
        DeviceBaseInfo deviceInfo;
        private System.Windows.Controls.Button _BtnShowAgain;
        private string _ShowAgainTips = string.Empty;
        private DispatcherTimer _ShowAgainTimer;
        private int _TimeElapse;

        /// <summary>
        /// The current device is read once here. With no connected device, _adbService stays null
        /// and the show-again click only restarts the countdown.
        /// </summary>
        public AuthorizeDialog()
        {
            if (WhatsApp.Manager.ConnectManager.GetInstance().GetCurrentInfo() != null)
            {
                deviceInfo = WhatsApp.Manager.ConnectManager.GetInstance().GetCurrentInfo();
                _adbService = new AdbService(deviceInfo);
            }
            InitializeComponent();
            OnLanguageChanged(LanguageHelper.CurrentLanguageName);
        }

        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void ModernWindow_Closing(object sender, CancelEventArgs e)
        {
            ModernWindowClosing(sender, e);
        }

        /// <summary>
        /// Stops and drops the timer so that no tick updates the button after the window is closed.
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


        // Device Authorized show again.
        private void Show_Again_Click(object sender, RoutedEventArgs e)
        {
            if (null != _adbService)
            {
                _adbService.AdbAuthenticateShow();
            }

           
            // The timer is null until the button's Loaded handler has run. Clicking earlier
            // re-shows the prompt with no countdown.
            if (null != _ShowAgainTimer)
            {
                _TimeElapse = 5;
                _BtnShowAgain.IsEnabled = false;
                _BtnShowAgain.Content = string.Format(_ShowAgainTips, _TimeElapse);
                _ShowAgainTimer.Start();
            }
        }

        /// <summary>
        /// Countdown: disabled button showing 5, 4, 3, 2, 1, then the ready text and enabled at 0.
        /// A single timer is created, and repeated Loaded events reset the count and restart it.
        /// </summary>
        private void Btn_Show_Again_Loaded(object sender, RoutedEventArgs e)
        {
            _TimeElapse = 5;
            _BtnShowAgain = sender as System.Windows.Controls.Button;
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

            // {0} in this format string takes the seconds left.
            _ShowAgainTips = GetRDString("Authorize_AndroidDevice_InstallApp_view_show_again_elapse_tip");
        }
    }
}
