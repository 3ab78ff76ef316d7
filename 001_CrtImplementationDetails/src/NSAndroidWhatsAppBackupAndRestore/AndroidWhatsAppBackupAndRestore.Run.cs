using System;
using System.IO;
using System.Threading;
using AndroidProc;

namespace NSAndroidWhatsAppBackupAndRestore
{
    /// <summary>
    /// The engine's run: the backup stages against the phone, the callbacks they raise and the
    /// answers that SetOperatorParam carries back to the waiting run.
    /// </summary>
    public partial class AndroidWhatsAppBackupAndRestore
    {
        private const string WhatsAppPackage = "com.whatsapp";

        /// <summary>The older app version whose data a backup may copy.</summary>
        public static readonly string LowApkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TS_Android", "apk", "com.whatsapp.apk");

        private readonly object m_answerLock = new object();
        private CLISetType? m_waitingFor;
        private bool m_answered;
        private CLIOperatorTypeAfterFail m_afterFail;
        private string m_answerValue;
        private volatile bool m_stopped;
        private CLIOperatorType m_currentStage = CLIOperatorType.MaxOperatorType;
        private string m_backupPassword;

        /// <summary>
        /// Backs the phone's WhatsApp data up into backupFolder/&lt;serial&gt; on the calling thread:
        /// the installed APK is kept there, the older version goes on, its data is backed up
        /// (apps/com.whatsapp/db) and the original APK goes back on. Once the original was kept,
        /// a run that ends early, in the last stage too, puts it back before it returns.
        /// </summary>
        public BackupRestoreErrorType BackupWhatsApp(string backupFolder)
        {
            m_stopped = false;
            m_backupPassword = null;
            string deviceFolder = Path.Combine(backupFolder, m_device.Serial);
            CLIOperatorType[] stages =
            {
                CLIOperatorType.CheckCurrentApkOperatorType,
                CLIOperatorType.BackupCurrentApkOperatorType,
                CLIOperatorType.InstallLowApkOperatorType,
                CLIOperatorType.BackupAppOperatorType,
                CLIOperatorType.InstallOriginAndroidAppOperatorType
            };
            bool originKept = false;
            try
            {
                foreach (CLIOperatorType stage in stages)
                {
                    m_currentStage = stage;
                    raise_OperationAdvanceEvent(this, stage);
                    if (!RunStageUntilDone(stage, deviceFolder))
                    {
                        if (originKept)
                        {
                            PutOriginBack(deviceFolder);
                        }
                        return BackupRestoreErrorType.ERROR_STOP_OPERATOR;
                    }
                    if (stage == CLIOperatorType.BackupCurrentApkOperatorType)
                    {
                        originKept = true;
                    }
                }
                return BackupRestoreErrorType.ERROR_BACKUP_COMPLETE;
            }
            finally
            {
                m_currentStage = CLIOperatorType.MaxOperatorType;
            }
        }

        /// <summary>
        /// Runs a stage until it succeeds: a lost phone is waited for, any other failure is
        /// reported and retried when the answer says so. False when the run was stopped or the
        /// failure was not retried.
        /// </summary>
        private bool RunStageUntilDone(CLIOperatorType stage, string deviceFolder)
        {
            while (!m_stopped)
            {
                BackupRestoreErrorType error = RunStage(stage, deviceFolder);
                if (m_stopped)
                {
                    return false;
                }
                if (error == BackupRestoreErrorType.ERROR_NO)
                {
                    return true;
                }
                bool retry;
                if (error == BackupRestoreErrorType.ERROR_ADB_DEVICE_NOT_FOUND)
                {
                    // The phone may still be coming back; a moment's pause keeps the run from
                    // asking for it over and over.
                    Pause(1000);
                    retry = Ask(CLISetType.SetDeviceConnect, delegate { raise_RequestDeviceRebootCompleteEvent(this, SetDeviceReconnected); });
                }
                else
                {
                    retry = Ask(CLISetType.SetOperatorAfterFail, delegate { raise_OperationFailedEvent(this, stage, error); });
                    if (m_afterFail != CLIOperatorTypeAfterFail.RetryOperator)
                    {
                        retry = false;
                    }
                }
                if (!retry)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Installs the kept original app once; a failure is reported as the last stage's, with
        /// no retry.
        /// </summary>
        private void PutOriginBack(string deviceFolder)
        {
            BackupRestoreErrorType error = RunStage(CLIOperatorType.InstallOriginAndroidAppOperatorType, deviceFolder);
            if (error != BackupRestoreErrorType.ERROR_NO)
            {
                raise_OperationFailedEvent(this, CLIOperatorType.InstallOriginAndroidAppOperatorType, error);
            }
        }

        private BackupRestoreErrorType RunStage(CLIOperatorType stage, string deviceFolder)
        {
            AdbService adb = new AdbService(m_device);
            string originApk = Path.Combine(deviceFolder, WhatsAppPackage + ".apk");
            AdbSdkError result;
            switch (stage)
            {
                case CLIOperatorType.CheckCurrentApkOperatorType:
                    bool exists = false;
                    result = adb.AdbCheckPackageApkExist(WhatsAppPackage, ref exists);
                    if (result != AdbSdkError.AdbSdkSucceed)
                    {
                        return ToError(result, BackupRestoreErrorType.ERROR_PACKAGE_NOT_EXIST);
                    }
                    if (!exists)
                    {
                        return BackupRestoreErrorType.ERROR_PACKAGE_NOT_EXIST;
                    }
                    return BackupRestoreErrorType.ERROR_NO;
                case CLIOperatorType.BackupCurrentApkOperatorType:
                    Directory.CreateDirectory(deviceFolder);
                    result = adb.AdbPullApk(WhatsAppPackage, originApk);
                    if (result != AdbSdkError.AdbSdkSucceed)
                    {
                        return ToError(result, BackupRestoreErrorType.ERROR_ORIGIAL_APK_NOT_EXIST);
                    }
                    return ToError(adb.AdbUninstallApk(WhatsAppPackage, true), BackupRestoreErrorType.ERROR_APK_UNINSTALL);
                case CLIOperatorType.InstallLowApkOperatorType:
                    return ToError(adb.AdbInstallApk(LowApkPath, WhatsAppPackage), BackupRestoreErrorType.ERROR_APK_FILE_CANNOT_FOUND);
                case CLIOperatorType.BackupAppOperatorType:
                    return BackupApp(adb, deviceFolder);
                case CLIOperatorType.InstallOriginAndroidAppOperatorType:
                    return ToError(adb.AdbInstallApk(originApk, WhatsAppPackage), BackupRestoreErrorType.ERROR_ORIGIAL_APK_NOT_EXIST);
            }
            return BackupRestoreErrorType.ERROR_INVALID_PARAM;
        }

        /// <summary>
        /// The phone shows its backup prompt while the backup runs; a phone with a backup password
        /// gives its data only for that password, which is asked for until it is right.
        /// </summary>
        private BackupRestoreErrorType BackupApp(AdbService adb, string deviceFolder)
        {
            raise_OperationEvent(this, CLIOperatorNotificationType.BackupConfirm);
            AdbSdkError result = adb.AdbBackupApp(WhatsAppPackage, m_backupPassword, deviceFolder);
            while (result == AdbSdkError.AdbSdkBackupPasswordError)
            {
                bool isErrorRetry = m_backupPassword != null;
                if (!Ask(CLISetType.SetBackupPassword, delegate { raise_RequestBackupPasswordEvent(this, isErrorRetry, SetPassword); }))
                {
                    return BackupRestoreErrorType.ERROR_STOP_OPERATOR;
                }
                m_backupPassword = m_answerValue;
                result = adb.AdbBackupApp(WhatsAppPackage, m_backupPassword, deviceFolder);
            }
            raise_OperationEvent(this, CLIOperatorNotificationType.BackupEnd);
            if (result == AdbSdkError.AdbSdkSucceed && !File.Exists(Path.Combine(deviceFolder, "apps", WhatsAppPackage, "db", "msgstore.db")))
            {
                return BackupRestoreErrorType.ERROR_BACKUP_FAILED_UNKNOWN;
            }
            return ToError(result, BackupRestoreErrorType.ERROR_PACKAGE_NOT_EXIST);
        }

        private static BackupRestoreErrorType ToError(AdbSdkError result, BackupRestoreErrorType fileMissing)
        {
            switch (result)
            {
                case AdbSdkError.AdbSdkSucceed: return BackupRestoreErrorType.ERROR_NO;
                case AdbSdkError.AdbSdkDeviceNotFound: return BackupRestoreErrorType.ERROR_ADB_DEVICE_NOT_FOUND;
                case AdbSdkError.AdbSdkFileNotExist: return fileMissing;
                case AdbSdkError.AdbSdkInstallUserRestricted: return BackupRestoreErrorType.ERROR_ADB_INSTALL_FAILED_USER_RESTRICTED;
                case AdbSdkError.AdbSdkTimeout: return BackupRestoreErrorType.ERROR_BACKUPRESTORE_TIMEOUT;
                default: return BackupRestoreErrorType.ERROR_ADB_UNKNOWN_ERROR;
            }
        }

        /// <summary>Waits the given time, or less when the run is stopped meanwhile.</summary>
        private void Pause(int milliseconds)
        {
            lock (m_answerLock)
            {
                if (!m_stopped)
                {
                    Monitor.Wait(m_answerLock, milliseconds);
                }
            }
        }

        /// <summary>
        /// Raises a request and waits until SetOperatorParam answers it; false when the run was
        /// stopped meanwhile.
        /// </summary>
        private bool Ask(CLISetType setType, Action raise)
        {
            lock (m_answerLock)
            {
                m_waitingFor = setType;
                m_answered = false;
            }
            raise();
            lock (m_answerLock)
            {
                while (!m_answered && !m_stopped)
                {
                    Monitor.Wait(m_answerLock);
                }
                m_waitingFor = null;
                return !m_stopped;
            }
        }

        /// <summary>Hands an answer to the run waiting for it; 0 when a run took it.</summary>
        private int SetOperatorParam(CLISetType setType, CLIOperatorTypeAfterFail afterFail, string value)
        {
            lock (m_answerLock)
            {
                if (m_waitingFor != setType || m_answered)
                {
                    return -1;
                }
                m_afterFail = afterFail;
                m_answerValue = value;
                m_answered = true;
                Monitor.PulseAll(m_answerLock);
                return 0;
            }
        }

        internal void StopRun()
        {
            lock (m_answerLock)
            {
                m_stopped = true;
                Monitor.PulseAll(m_answerLock);
            }
        }

        internal void RedisplayBackupPrompt()
        {
            if (m_currentStage == CLIOperatorType.BackupAppOperatorType)
            {
                raise_OperationEvent(this, CLIOperatorNotificationType.BackupConfirm);
            }
        }
    }

    /// <summary>The engine's module-level functions, acting on the latest engine.</summary>
    internal static class Module1
    {
        public static void Stop()
        {
            AndroidWhatsAppBackupAndRestore instance = AndroidWhatsAppBackupAndRestore.g_instance;
            if (instance != null)
            {
                instance.StopRun();
            }
        }

        public static void RedisplayBackupRestore()
        {
            AndroidWhatsAppBackupAndRestore instance = AndroidWhatsAppBackupAndRestore.g_instance;
            if (instance != null)
            {
                instance.RedisplayBackupPrompt();
            }
        }
    }
}

namespace std
{
    /// <summary>std::wstring as the native side lays it out (MSVC x86).</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 24)]
    internal struct et
    {
    }

    /// <summary>std::string as the native side lays it out (MSVC x86).</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 24)]
    internal struct dq
    {
    }
}

namespace Json
{
    /// <summary>The native JSON value the engine keeps its backup description in.</summary>
    internal struct Value
    {
    }
}
