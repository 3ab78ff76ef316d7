using AndroidProc;
using AndroidWhatsApp;
using NSAndroidWhatsAppBackupAndRestore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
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
        /// <summary>
        /// A dialog the page opens. It is made, shown and closed on the UI thread, so a close asked
        /// for after the show reaches the dialog whichever of the two runs first.
        /// </summary>
        private class PageDialog
        {
            public BaseDialogEx Dialog;
            public bool Closed;
        }

        private ModernFrame _Frame;
        private DeviceBaseInfo _deviceBaseInfo;
        private AndroidWhatsAppBackupAndRestore _backupInstance;
        private readonly Dictionary<BackupingStages, BackupingStageStatus> _stageStatus = new Dictionary<BackupingStages, BackupingStageStatus>();
        private readonly object _deviceLock = new object();
        private PageDialog _backupConfirmDlg;
        private PageDialog _installApkDlg;
        private PageDialog _passwordDlg;
        private PageDialog _deviceStateDlg;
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
            this._stageStatus[BackupingStages.BackupAndUninstallApp] = BackupingStageStatus.Waitting;
            this._stageStatus[BackupingStages.RestallApp] = BackupingStageStatus.Waitting;
            this._stageStatus[BackupingStages.BackupAppData] = BackupingStageStatus.Waitting;
            this._stageStatus[BackupingStages.ReInstallOriginalApp] = BackupingStageStatus.Waitting;
            this._stageStatus[BackupingStages.Decoding] = BackupingStageStatus.Waitting;
            this._deviceBaseInfo = ConnectManager.GetInstance().GetCurrentInfo();
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.OnActive", "Back up " + this._deviceBaseInfo);
            this._backupInstance = new AndroidWhatsAppBackupAndRestore(this._deviceBaseInfo);
            this._backupInstance.OperationAdvanceEvent += new OperationAdvanceEventHandler(BackupInstance_OperationAdvanceEvent);
            this._backupInstance.OperationEvent += new OperationEventHandler(BackupInstance_OperationEvent);
            this._backupInstance.OperationFailedEvent += new OperationFailedEventHandler(BackupInstance_OperationFailedEvent);
            this._backupInstance.RequestBackupPasswordEvent += new RequestBackupPasswordEventHandler(BackupInstance_RequestBackupPasswordEvent);
            this._backupInstance.RequestDeviceRebootCompleteEvent += new RequestDeviceRebootCompleteEventHandler(BackupInstance_RequestDeviceRebootCompleteEvent);
            ConnectManager.GetInstance().DeviceConnectedEvent += new DeviceConnectedEventHandler(DeviceManager_DeviceStateEvent);
            ConnectManager.GetInstance().DeviceStateChangeEvent += new DeviceStatusChangedEventHandler(DeviceManager_DeviceStateEvent);
            ConnectManager.GetInstance().DeviceDisconnectEvent += new DeviceDisconnectedEventHandler(DeviceManager_DeviceDisconnectEvent);
            base.OnActive();
        }

        /// <summary>
        /// The backup starts once the page is shown, so its dialogs and its end have the frame.
        /// </summary>
        public override void OnViewLoad(object view)
        {
            this._Frame = view as ModernFrame;
            base.OnViewLoad(view);
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.OnViewLoad", "Start the backup task.");
            Task.Factory.StartNew(RunBackup, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Closing the window stops the backup as the user's stop.
        /// </summary>
        public override bool OnClosing()
        {
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.OnClosing", "Stop the backup.");
            if (this._backupInstance != null)
            {
                this._stoppedByUser = true;
                this._backupInstance.StopBackupWhatsApp();
            }
            return base.OnClosing();
        }

        /// <summary>
        /// The frame is dropped, so a run that ends after the page was left navigates nothing.
        /// </summary>
        public override void OnDeactive()
        {
            ConnectManager.GetInstance().DeviceConnectedEvent -= new DeviceConnectedEventHandler(DeviceManager_DeviceStateEvent);
            ConnectManager.GetInstance().DeviceStateChangeEvent -= new DeviceStatusChangedEventHandler(DeviceManager_DeviceStateEvent);
            ConnectManager.GetInstance().DeviceDisconnectEvent -= new DeviceDisconnectedEventHandler(DeviceManager_DeviceDisconnectEvent);
            this._Frame = null;
            base.OnDeactive();
        }

        /// <summary>
        /// Runs the engine, closes every dialog it left open, then decrypts the backup and goes on
        /// to the scan; a run that ended early goes back to ConnectedView.
        /// </summary>
        private void RunBackup()
        {
            // The run has a thread of its own (LongRunning); as a foreground thread it keeps the
            // process until the put-back that closing the window starts has finished.
            Thread.CurrentThread.IsBackground = false;
            // Home would start the module afresh while the engine works on the phone.
            Protocols.Protocols.SendChangeHomeButtonEnableMessage(false);
            BackupRestoreErrorType result = this._backupInstance.BackupWhatsApp(BackupManager.BackupDbFolder);
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.RunBackup", "Backup ended with " + result);
            lock (this._deviceLock)
            {
                // The engine no longer waits for the phone.
                this._deviceReconnect = null;
                CloseDialog(this._deviceStateDlg);
                this._deviceStateDlg = null;
            }
            CloseDialog(this._backupConfirmDlg);
            CloseDialog(this._passwordDlg);
            CloseDialog(this._installApkDlg);
            this._backupConfirmDlg = null;
            this._passwordDlg = null;
            this._installApkDlg = null;

            // The data is backed up once the last stage has started; a backup whose original app
            // could not be put back still holds it.
            bool backupDone = this.ReInstallOriginalAppStatus != BackupingStageStatus.Waitting;
            if (result != BackupRestoreErrorType.ERROR_BACKUP_COMPLETE && (!backupDone || this._stoppedByUser))
            {
                LogHelper.WriteLog("BackupWhatsAppDataViewModel.RunBackup", string.Format("Ended early: stopped by user = {0}, reinstall failed = {1}", this._stoppedByUser, this._reinstallFailed));
                Protocols.Protocols.SendChangeHomeButtonEnableMessage(true);
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (this._Frame == null)
                    {
                        LogHelper.WriteLog("BackupWhatsAppDataViewModel.RunBackup", "The page was left.");
                        return;
                    }
                    if (this._reinstallFailed || backupDone)
                    {
                        ReInstallOriginalWhatsAppDialog reinstallDialog = new ReInstallOriginalWhatsAppDialog();
                        reinstallDialog.Owner = Application.Current.MainWindow;
                        reinstallDialog.ShowDialog();
                    }
                    if (!this._stoppedByUser)
                    {
                        ManualBackupGuideDialog guideDialog = new ManualBackupGuideDialog();
                        guideDialog.Owner = Application.Current.MainWindow;
                        guideDialog.ShowDialog();
                    }
                    GoToPage("/WhatsApp;component/Views/ConnectedView.xaml");
                });
                return;
            }
            if (result == BackupRestoreErrorType.ERROR_BACKUP_COMPLETE)
            {
                SetStage(BackupingStages.ReInstallOriginalApp, BackupingStageStatus.Successed);
            }
            SetStage(BackupingStages.Decoding, BackupingStageStatus.Execute);
            string deviceBackupPath = Path.Combine(BackupManager.BackupDbFolder, this._deviceBaseInfo.Serial);
            AndroidWhatsAppDecrypt decrypt = new AndroidWhatsAppDecrypt();
            decrypt.CLIInitAndroidPackageData(AppDomain.CurrentDomain.BaseDirectory + @"Logs", AppDomain.CurrentDomain.BaseDirectory + @"config");
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.RunBackup", "Decoding ended with " + decrypt.GetAndroidWhatsAppInfo(deviceBackupPath));
            SetStage(BackupingStages.Decoding, BackupingStageStatus.Successed);

            BackupManager.BackupMediaPath = Path.Combine(deviceBackupPath, "Media");
            BackupManager.CompleteEveryDayDbFlag = true;
            BackupManager.RestallWhatsAppSucceed = (result == BackupRestoreErrorType.ERROR_BACKUP_COMPLETE);
            BackupFileInfo backupFileInfo = new BackupFileInfo();
            backupFileInfo.Path = BackupManager.BackupDbFolder;
            BackupFileInfoSerializer.BackupFileInfoSerializerServer.GetWhatsAppSerializerToJsonInstance().WriteBackupFileInfo(backupFileInfo);
            Protocols.Protocols.SendChangeHomeButtonEnableMessage(true);
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                GoToPage("/WhatsApp;component/Views/WhatsAppDataView.xaml");
            });
        }

        /// <summary>
        /// Runs on the UI thread; nothing is navigated once the page was left.
        /// </summary>
        private void GoToPage(string page)
        {
            if (this._Frame == null)
            {
                LogHelper.WriteLog("BackupWhatsAppDataViewModel.GoToPage", "The page was left: " + page);
                return;
            }
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.GoToPage", page);
            this.CanNavigate = true;
            NavigationCommands.GoToPage.Execute(page, this._Frame);
        }

        private void SetStage(BackupingStages stage, BackupingStageStatus status)
        {
            this._stageStatus[stage] = status;
            OnPropertyChanged(stage + "Status");
        }

        /// <summary>
        /// Opens a dialog for the running backup; a stop its user confirms ends the backup.
        /// </summary>
        private PageDialog ShowDialog(Func<BaseDialogEx> create)
        {
            PageDialog pageDialog = new PageDialog();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (pageDialog.Closed)
                {
                    return;
                }
                pageDialog.Dialog = create();
                pageDialog.Dialog.Owner = Application.Current.MainWindow;
                LogHelper.WriteLog("BackupWhatsAppDataViewModel.ShowDialog", pageDialog.Dialog.GetType().Name);
                bool? dialogResult = pageDialog.Dialog.ShowDialog();
                pageDialog.Dialog = null;
                if (dialogResult == true)
                {
                    LogHelper.WriteLog("BackupWhatsAppDataViewModel.ShowDialog", "The user stops the backup.");
                    this._stoppedByUser = true;
                    this._backupInstance.StopBackupWhatsApp();
                }
            });
            return pageDialog;
        }

        private static void CloseDialog(PageDialog pageDialog)
        {
            if (pageDialog == null)
            {
                return;
            }
            DispatcherHelper.CheckBeginInvokeOnUI(() => CloseDialogOnUI(pageDialog));
        }

        /// <summary>
        /// A dialog whose stop question is open is inside its Closing handler and can't be closed
        /// yet: the question is dismissed (which is no stop), and the close is posted again to run
        /// once that handler has returned.
        /// </summary>
        private static void CloseDialogOnUI(PageDialog pageDialog)
        {
            pageDialog.Closed = true;
            BaseDialogEx dialog = pageDialog.Dialog;
            if (dialog == null)
            {
                return;
            }
            bool questionOpen = !dialog.MessageDlgClosed;
            dialog.SetCanClose();
            if (questionOpen)
            {
                dialog.Dispatcher.BeginInvoke(new Action(() => CloseDialogOnUI(pageDialog)));
                return;
            }
            dialog.Close();
        }

        #region Engine events

        private void BackupInstance_OperationAdvanceEvent(object sender, CLIOperatorType subMessage)
        {
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.OperationAdvance", subMessage.ToString());
            CloseDialog(this._installApkDlg);
            this._installApkDlg = null;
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
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.OperationEvent", subMessage.ToString());
            switch (subMessage)
            {
                case CLIOperatorNotificationType.BackupConfirm:
                    if (this._backupConfirmDlg == null)
                    {
                        this._backupConfirmDlg = ShowDialog(() => new AuthorizeAndroidDeviceBackupDialog(this._backupInstance));
                    }
                    break;
                case CLIOperatorNotificationType.BackupEnd:
                    CloseDialog(this._backupConfirmDlg);
                    CloseDialog(this._passwordDlg);
                    this._backupConfirmDlg = null;
                    this._passwordDlg = null;
                    break;
            }
        }

        private void BackupInstance_RequestBackupPasswordEvent(object sender, bool isErrorRetry, Func<string, int> SetPassword)
        {
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.RequestBackupPassword", "isErrorRetry = " + isErrorRetry);
            // A wrong password is shown by the open dialog itself; a dialog closed after its OK is
            // opened again.
            if (this._passwordDlg == null || this._passwordDlg.Dialog == null)
            {
                this._passwordDlg = ShowDialog(() => new PasswordAuthentificationDialog(this._backupInstance, SetPassword));
            }
        }

        private void BackupInstance_OperationFailedEvent(object sender, CLIOperatorType operatorType, BackupRestoreErrorType errorType)
        {
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.OperationFailed", operatorType + " " + errorType);
            if (operatorType == CLIOperatorType.InstallOriginAndroidAppOperatorType)
            {
                this._reinstallFailed = true;
            }
            if (errorType == BackupRestoreErrorType.ERROR_ADB_INSTALL_FAILED_USER_RESTRICTED || errorType == BackupRestoreErrorType.ERROR_OPPO_INSTALL_APK_FAILED)
            {
                // The dialog's button retries the install once the phone allows it.
                if (this._installApkDlg == null)
                {
                    this._installApkDlg = ShowDialog(() => new AuthorizeAndroidDeviceInstallApkDlg(this._deviceBaseInfo, this._backupInstance));
                }
                return;
            }
            this._backupInstance.Stop();
        }

        /// <summary>
        /// A phone that is authorized is handed back at once (the engine asks again if ADB still
        /// misses it); until then its state's dialog is shown.
        /// </summary>
        private void BackupInstance_RequestDeviceRebootCompleteEvent(object sender, Func<DeviceBaseInfo, int> deviceReconnectAction)
        {
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.RequestDeviceRebootComplete", "The engine waits for the phone.");
            lock (this._deviceLock)
            {
                this._deviceReconnect = deviceReconnectAction;
                ShowDeviceState(ConnectManager.GetInstance().GetCurrentInfo(), ConnectManager.GetInstance().GetCurrentState());
            }
        }

        #endregion

        private void DeviceManager_DeviceStateEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            lock (this._deviceLock)
            {
                if (this._deviceReconnect != null)
                {
                    ShowDeviceState(args.Info, args.Info.Status);
                }
            }
        }

        private void DeviceManager_DeviceDisconnectEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            lock (this._deviceLock)
            {
                if (this._deviceReconnect != null)
                {
                    ShowDeviceState(args.Info, DeviceStatus.Unknown_Connect);
                }
            }
        }

        /// <summary>
        /// While the engine waits for the phone, shows what the phone's state asks of the user,
        /// and hands the phone back once it is authorized. Called under _deviceLock.
        /// </summary>
        private void ShowDeviceState(DeviceBaseInfo info, DeviceStatus status)
        {
            LogHelper.WriteLog("BackupWhatsAppDataViewModel.ShowDeviceState", status.ToString());
            CloseDialog(this._deviceStateDlg);
            this._deviceStateDlg = null;
            if (status == DeviceStatus.Authorized_Connect)
            {
                Func<DeviceBaseInfo, int> reconnect = this._deviceReconnect;
                this._deviceReconnect = null;
                reconnect(info);
                return;
            }
            this._deviceStateDlg = ShowDialog(() =>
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
            });
        }
    }
}
