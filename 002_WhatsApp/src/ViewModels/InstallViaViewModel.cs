/*
 * Backs the install-via-USB step: its command reports a continue click and sends the frame
 * captured in OnViewLoad to the connected view.
 */
using AndroidProc;
using System.Windows;
using System.Windows.Input;
using TS.UI.Controls;
using TS.UI.Presentations;
using WhatsApp.Controls;
using WhatsApp.Manager;
using WhatsApp.Protocols;
using WhatsApp.Views;

namespace WhatsApp.ViewModels
{
    public class InstallViaViewModel : BaseViewModel
    {
        private ModernFrame _Frame;
        public RelayCommand OpenViaCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess",
                        "ClickviaUSBContinue", "");
                    // _Frame stays null until OnViewLoad has run.
                    NavigationCommands.GoToPage.Execute("/WhatsApp;component/Views/ConnectedView.xaml", this._Frame);

                });
            }
        }

        public override void OnViewLoad(object view)
        {
            _Frame = (view as ModernFrame);
            base.OnViewLoad(view);
        }
    }
}
