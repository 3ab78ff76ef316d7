/*
 * Lets the user ask the connected Android device to show its ADB authorization prompt again. On
 * activation it reads the current device from the ConnectManager singleton and builds an
 * AdbService for it. ShowAgainCommand then calls that service, and does nothing until an
 * activation has found a device.
 */
using AndroidProc;
using System;
using TS.UI.Presentations;
using WhatsApp.Manager;

namespace WhatsApp.ViewModels
{
    public class AuthorizeViewModel : BaseViewModel
    {
        private AdbService _adbService;
        private DeviceBaseInfo deviceInfo;

        public RelayCommand ShowAgainCommand
        {
            get
            {
                // A new command object is built on every read of this property, and it has no
                // can-execute check.
                var temp = new RelayCommand(new Action<object>(p =>
                {
                    if (_adbService != null)
                    {
                        _adbService.AdbAuthenticateShow();
                    }
                }), null);
                return temp;
            }
        }

        public override void OnActive()
        {
            // When no device is current, the fields are left as they are, so a service from an
            // earlier activation stays in use.
            if (ConnectManager.GetInstance().GetCurrentInfo() != null)
            {
                deviceInfo = ConnectManager.GetInstance().GetCurrentInfo();
                _adbService = new AdbService(deviceInfo);
            }
            base.OnActive();
        }
    }
}
