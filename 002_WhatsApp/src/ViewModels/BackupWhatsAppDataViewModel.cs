using AndroidProc;
using AndroidWhatsApp;
using NSAndroidWhatsAppBackupAndRestore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TS.UI.Controls;
using TS.UI.Presentations;
using WhatsApp.Dialogs;
using WhatsApp.Helper;
using WhatsApp.Manager;
using WhatsApp.Models;
using WhatsApp.Models.BackupWhatsApp;

namespace WhatsApp.ViewModels
{
    /// <summary>
    /// Backs the phone's WhatsApp data up with the engine, shows each stage's progress, opens the
    /// dialog each engine request needs, decrypts the backed-up database and then goes on to the scan.
    /// </summary>
    public class BackupWhatsAppDataViewModel : BaseViewModel
    {
        private ModernFrame _Frame;
        private DeviceBaseInfo _deviceBaseInfo;
        private AndroidWhatsAppBackupAndRestore _backupInstance;
        private readonly Dictionary<BackupingStages, BackupingStageStatus> _stageStatus = new Dictionary<BackupingStages, BackupingStageStatus>();
        private BaseDialogEx _backupConfirmDlg;
        private BaseDialogEx _installApkDlg;
        private BaseDialogEx _passwordDlg;
        private BaseDialogEx _deviceStateDlg;
        private Func<DeviceBaseInfo, int> _deviceReconnect;
        private bool _reinstallFailed;
        private bool _stoppedByUser;

        #region Properties

        public BackupingStageStatus BackupAndUninstallAppStatus { get { return _stageStatus[BackupingStages.BackupAndUninstallApp]; } }

        public BackupingStageStatus RestallAppStatus { get { return _stageStatus[BackupingStages.RestallApp]; } }

        public BackupingStageStatus BackupAppDataStatus { get { return _stageStatus[BackupingStages.BackupAppData]; } }

        public BackupingStageStatus ReInstallOriginalAppStatus { get { return _stageStatus[BackupingStages.ReInstallOriginalApp]; } }

        public BackupingStageStatus DecodingStatus { get { return _stageStatus[BackupingStages.Decoding]; } }

        #endregion

        public override void OnActive()
        {
            this.CanNavigate = false;
            foreach (BackupingStages stage in new[] { BackupingStages.BackupAndUninstallApp, BackupingStages.RestallApp, BackupingStages.BackupAppData, BackupingStages.ReInstallOriginalApp, BackupingStages.Decoding })
            {
                _stageStatus[stage] = BackupingStageStatus.Waitting;
            }
            _deviceBaseInfo = ConnectManager.GetInstance().GetCurrentInfo();
            _backupInstance = new AndroidWhatsAppBackupAndRestore(_deviceBaseInfo);
            _backupInstance.OperationAdvanceEvent += BackupInstance_OperationAdvanceEvent;
            _backupInstance.OperationEvent += BackupInstance_OperationEvent;
            _backupInstance.OperationFailedEvent += BackupInstance_OperationFailedEvent;
            _backupInstance.RequestBackupPasswordEvent += BackupInstance_RequestBackupPasswordEvent;
            _backupInstance.RequestDeviceRebootCompleteEvent += BackupInstance_RequestDeviceRebootCompleteEvent;
            ConnectManager.GetInstance().DeviceConnectedEvent += DeviceManager_DeviceStateEvent;
            ConnectManager.GetInstance().DeviceStateChangeEvent += DeviceManager_DeviceStateEvent;
            ConnectManager.GetInstance().DeviceDisconnectEvent += DeviceManager_DeviceStateEvent;
            base.OnActive();
        }

        /// <summary>
        /// The backup starts once the page is shown, so its dialogs and its end have the frame.
        /// </summary>
        public override void OnViewLoad(object view)
        {
            _Frame = view as ModernFrame;
            base.OnViewLoad(view);
            Task.Factory.StartNew(RunBackup, TaskCreationOptions.LongRunning);
        }

        public override bool OnClosing()
        {
            _backupInstance?.StopBackupWhatsApp();
            return base.OnClosing();
        }

        public override void OnDeactive()
        {
            ConnectManager.GetInstance().DeviceConnectedEvent -= DeviceManager_DeviceStateEvent;
            ConnectManager.GetInstance().DeviceStateChangeEvent -= DeviceManager_DeviceStateEvent;
            ConnectManager.GetInstance().DeviceDisconnectEvent -= DeviceManager_DeviceStateEvent;
            base.OnDeactive();
        }

        private void RunBackup()
        {
            BackupRestoreErrorType result = _backupInstance.BackupWhatsApp(BackupManager.BackupDbFolder);
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.RunBackup", "Backup ended with " + result);
            // The engine no longer waits for the phone.
            _deviceReconnect = null;
            CloseDialog(_deviceStateDlg);
            string deviceBackupPath = Path.Combine(BackupManager.BackupDbFolder, _deviceBaseInfo.Serial);
            // A backup whose original app could not be put back still holds the data.
            if (result != BackupRestoreErrorType.ERROR_BACKUP_COMPLETE && !_reinstallFailed)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (!_stoppedByUser)
                    {
                        new ManualBackupGuideDialog { Owner = Application.Current.MainWindow }.ShowDialog();
                    }
                    GoToPage("/WhatsApp;component/Views/ConnectedView.xaml");
                });
                return;
            }
            SetStage(BackupingStages.ReInstallOriginalApp, BackupingStageStatus.Successed);
            SetStage(BackupingStages.Decoding, BackupingStageStatus.Execute);
            AndroidWhatsAppDecrypt decrypt = new AndroidWhatsAppDecrypt();
            decrypt.CLIInitAndroidPackageData(AppDomain.CurrentDomain.BaseDirectory + @"Logs", AppDomain.CurrentDomain.BaseDirectory + @"config");
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.RunBackup", "Decoding ended with " + decrypt.GetAndroidWhatsAppInfo(deviceBackupPath));
            SetStage(BackupingStages.Decoding, BackupingStageStatus.Successed);

            BackupManager.BackupMediaPath = Path.Combine(deviceBackupPath, "Media");
            BackupManager.CompleteEveryDayDbFlag = true;
            BackupManager.RestallWhatsAppSucceed = !_reinstallFailed;
            BackupFileInfoSerializer.BackupFileInfoSerializerServer.GetWhatsAppSerializerToJsonInstance().WriteBackupFileInfo(new BackupFileInfo { Path = BackupManager.BackupDbFolder });
            GoToPage("/WhatsApp;component/Views/WhatsAppDataView.xaml");
        }

        private void GoToPage(string page)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.CanNavigate = true;
                NavigationCommands.GoToPage.Execute(page, this._Frame);
            });
        }

        private void SetStage(BackupingStages stage, BackupingStageStatus status)
        {
            _stageStatus[stage] = status;
            OnPropertyChanged(stage + "Status");
        }

        /// <summary>
        /// Opens a dialog, made on the UI thread, for the running backup; a stop its user confirms
        /// ends the backup.
        /// </summary>
        private void ShowDialog(Func<BaseDialogEx> create, Action<BaseDialogEx> keep)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                BaseDialogEx dialog = create();
                keep(dialog);
                dialog.Owner = Application.Current.MainWindow;
                if (dialog.ShowDialog() == true)
                {
                    _stoppedByUser = true;
                    _backupInstance.StopBackupWhatsApp();
                }
            });
        }

        private static void CloseDialog(BaseDialogEx dialog)
        {
            if (dialog != null)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    dialog.SetCanClose();
                    dialog.Close();
                });
            }
        }

        #region Engine events

        private void BackupInstance_OperationAdvanceEvent(object sender, CLIOperatorType subMessage)
        {
            CloseDialog(_installApkDlg);
            _installApkDlg = null;
            BackupingStages stage = BackupingStages.Unknown;
            switch (subMessage)
            {
                case CLIOperatorType.CheckCurrentApkOperatorType:
                case CLIOperatorType.BackupCurrentApkOperatorType:
                    stage = BackupingStages.BackupAndUninstallApp;
                    break;
                case CLIOperatorType.InstallLowApkOperatorType:
                    stage = BackupingStages.RestallApp;
                    break;
                case CLIOperatorType.BackupAppOperatorType:
                    stage = BackupingStages.BackupAppData;
                    break;
                case CLIOperatorType.InstallOriginAndroidAppOperatorType:
                    stage = BackupingStages.ReInstallOriginalApp;
                    break;
            }
            if (stage == BackupingStages.Unknown)
            {
                return;
            }
            // Every stage before the one that starts has succeeded.
            for (BackupingStages done = BackupingStages.BackupAndUninstallApp; done < stage; done++)
            {
                SetStage(done, BackupingStageStatus.Successed);
            }
            SetStage(stage, BackupingStageStatus.Execute);
        }

        private void BackupInstance_OperationEvent(object sender, CLIOperatorNotificationType subMessage)
        {
            if (subMessage == CLIOperatorNotificationType.BackupConfirm && _backupConfirmDlg == null)
            {
                ShowDialog(() => new AuthorizeAndroidDeviceBackupDialog(_backupInstance), d => _backupConfirmDlg = d);
            }
            else if (subMessage == CLIOperatorNotificationType.BackupEnd)
            {
                CloseDialog(_backupConfirmDlg);
                CloseDialog(_passwordDlg);
                _backupConfirmDlg = null;
                _passwordDlg = null;
            }
        }

        private void BackupInstance_RequestBackupPasswordEvent(object sender, bool isErrorRetry, Func<string, int> SetPassword)
        {
            // A wrong password is shown by the open dialog itself.
            if (!isErrorRetry && _passwordDlg == null)
            {
                ShowDialog(() => new PasswordAuthentificationDialog(_backupInstance, SetPassword), d => _passwordDlg = d);
            }
        }

        private void BackupInstance_OperationFailedEvent(object sender, CLIOperatorType operatorType, BackupRestoreErrorType errorType)
        {
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.OperationFailed", operatorType + " " + errorType);
            if (errorType == BackupRestoreErrorType.ERROR_ADB_INSTALL_FAILED_USER_RESTRICTED || errorType == BackupRestoreErrorType.ERROR_OPPO_INSTALL_APK_FAILED)
            {
                // The dialog's button retries the install once the phone allows it.
                if (_installApkDlg == null)
                {
                    ShowDialog(() => new AuthorizeAndroidDeviceInstallApkDlg(_deviceBaseInfo, _backupInstance), d => _installApkDlg = d);
                }
                return;
            }
            if (operatorType == CLIOperatorType.InstallOriginAndroidAppOperatorType)
            {
                _reinstallFailed = true;
            }
            _backupInstance.Stop();
        }

        private void BackupInstance_RequestDeviceRebootCompleteEvent(object sender, Func<DeviceBaseInfo, int> deviceReconnectAction)
        {
            _deviceReconnect = deviceReconnectAction;
            ShowDeviceState(ConnectManager.GetInstance().GetCurrentInfo(), ConnectManager.GetInstance().GetCurrentState());
        }

        #endregion

        private void DeviceManager_DeviceStateEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            if (_deviceReconnect != null)
            {
                ShowDeviceState(args.Info, args.Info.Status);
            }
        }

        /// <summary>
        /// While the engine waits for the phone, shows what the phone's state asks of the user,
        /// and hands the phone back once it is usable again.
        /// </summary>
        private void ShowDeviceState(DeviceBaseInfo info, DeviceStatus status)
        {
            CloseDialog(_deviceStateDlg);
            _deviceStateDlg = null;
            if (status == DeviceStatus.Authorized_Connect)
            {
                var reconnect = _deviceReconnect;
                _deviceReconnect = null;
                reconnect?.Invoke(info);
                return;
            }
            ShowDialog(() =>
            {
                switch (status)
                {
                    case DeviceStatus.Unknown_Connect:
                        return new NotConnectDialog();
                    case DeviceStatus.Offline_Connect:
                        return new OfflineDialog();
                    case DeviceStatus.Unauthorized_Connect:
                        return new AuthorizeDialog();
                    case DeviceStatus.mtpConnect:
                        return new DebugGuideDialog();
                    default:
                        return new ConnectUnRecognized();
                }
            }, d => _deviceStateDlg = d);
        }
    }
}
