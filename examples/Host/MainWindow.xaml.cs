using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using WhatsApp.Protocols.Messenger;
using WhatsApp.Views;
using Protocols = WhatsApp.Protocols.Protocols;

namespace Host
{
    /// <summary>
    /// Holds the module's MainView and answers what the module asks of its host.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Registered before the module is built, so its first requests are answered.
            Messenger.Default.Register<bool>(this, Protocols.ChangeHomeButtonEnableToken, enable => Dispatcher.BeginInvoke(new Action(() => btn_home.IsEnabled = enable)));
            // The licence check stays in force: this host has no registration, so it says so and always answers "not registered".
            Messenger.Default.Register<Action<bool>>(this, Protocols.ShowRegisterLimitDialogToken, answer =>
            {
                MessageBox.Show(this, (string)FindResource("host_not_registered"), Title, MessageBoxButton.OK, MessageBoxImage.Information);
                answer(false);
            });
            Messenger.Default.Register<string>(this, Protocols.RequestSupportURLToken, key => Process.Start(new ProcessStartInfo((string)FindResource(key)) { UseShellExecute = true }));
            InitializeComponent();
        }

        private MainView View
        {
            get { return (MainView)module.Content; }
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            // The data page answers whether it may be left; when no page answers, home needs no confirmation.
            bool answered = false;
            Messenger.Default.Send<Action<bool>>(leave =>
            {
                answered = true;
                if (leave)
                {
                    GoHome();
                }
            }, Protocols.HomeConfirmReqToken);
            if (!answered)
            {
                GoHome();
            }
        }

        private void GoHome()
        {
            View.Cleanup();
            module.Content = new MainView();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = View.OnWindowClosing();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            View.Cleanup();
        }
    }
}
