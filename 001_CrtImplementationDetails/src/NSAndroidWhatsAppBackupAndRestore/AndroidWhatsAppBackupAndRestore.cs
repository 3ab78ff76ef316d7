/*
 * Gives managed code a front end for a backup and restore process on an Android device. An
 * instance holds the device info and publishes five events, whose handlers receive enum codes or
 * callbacks. Callers answer those events through SetPassword, RetryAfterFailed,
 * SetDeviceReconnected and Stop, which each pass a CLISetType, an after-fail choice and a string
 * to SetOperatorParam. The enums define the callback, operation, notification, setting and error
 * codes. StringConverter turns two native string layouts into .NET strings by reading their fields
 * at fixed byte offsets.
 */
using System;
using System.Text;
using NSAndroidWhatsAppBackupAndRestore;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;


namespace NSAndroidWhatsAppBackupAndRestore
{
    /// <summary>
    /// 回调类型
    /// </summary>
    public enum CLICallbackType
    {
        /// <summary>
        /// 操作进步
        /// </summary>
        OperationAdvanceNotification = 0,

        /// <summary>
        /// 操作通知
        /// </summary>
        OperationNotification = 1,

        /// <summary>
        /// 操作失败->请求重试
        /// </summary>
        OperationAfterFailedRequest = 2,

        /// <summary>
        /// 要求输入密码
        /// </summary>
        BackupPasswordRequest = 3,

        WaitDeviceRequest = 4
      };

    /// <summary>
    /// 调用应用类型
    /// </summary>
    public enum CLIAppType
    {
        WhatsappApp = 0,

        /// <summary>
        /// This count member equals 1, one past the last real app type.
        /// </summary>
        MaxAppType
    };


    /// <summary>
    /// 操作类型
    /// </summary>
    public enum CLIOperatorType
    { 
        /// <summary>
        /// 0
        /// </summary>
        CheckCurrentApkOperatorType = 0,

        BackupCurrentApkOperatorType = 1,

        InstallLowApkOperatorType = 2,

        BackupAppOperatorType = 3,

        RestoreAppOperatorType = 4,

        InstallOriginAndroidAppOperatorType = 5,

        RebootDeviceOperatorType = 6,

        /// <summary>
        /// Equals 7, the number of operation types declared before it.
        /// </summary>
        MaxOperatorType
    };

    /// <summary>
    /// 操作失败后操作类型
    /// </summary>
    public enum CLIOperatorTypeAfterFail
    {
        /// <summary>
        /// 重试
        /// </summary>
        RetryOperator,

        /// <summary>
        /// 停止
        /// </summary>
        StopOperator,

        /// <summary>
        /// Equals 2; SetPassword and SetDeviceReconnected pass it where no retry or stop choice
        /// applies.
        /// </summary>
        MaxOperatorTypeAfterFail
    };

    /// <summary>
    /// 操作通知类型
    /// </summary>
    public enum CLIOperatorNotificationType
    { 
        BackupConfirm = 0,

        RestoreConfirm = 1,

        BackupEnd = 2,

        RestoreEnd = 3,

        MaxOperatorNotificationType
    };

    /// <summary>
    /// 设置类型
    /// </summary>
    public enum CLISetType
    {
        /// <summary>
        /// 操作失败后是否重试
        /// </summary>
        SetOperatorAfterFail = 0,

        SetBackupPassword = 1,

        SetDeviceConnect = 2
    };

    /// <summary>
    /// The Func handed to handlers has the same shape as SetDeviceReconnected, so a handler can
    /// pass that method as the reconnect action.
    /// </summary>
    public delegate void RequestDeviceRebootCompleteEventHandler(object sender, Func<AndroidProc.DeviceBaseInfo, int> deviceReconnectAction);

    /// <summary>
    /// U1 marshals the flag as one byte; the Func has the same shape as SetPassword.
    /// </summary>
    public delegate void RequestBackupPasswordEventHandler(object sender, [MarshalAsAttribute(UnmanagedType.U1)] bool isErrorRetry, Func<string, int> SetPassword);

    public delegate void OperationAdvanceEventHandler(object sender, CLIOperatorType subMessage);

    public delegate void OperationEventHandler(object sender, CLIOperatorNotificationType subMessage);

    public delegate void OperationFailedEventHandler(object sender, CLIOperatorType operatorType, BackupRestoreErrorType errorType);

    /// <summary>
    /// 错误类型
    /// </summary>
    public enum BackupRestoreErrorType
    {
        /// <summary>
        /// Lies below every other member; the rest run from -3 through 30, with ERROR_NO at 0.
        /// </summary>
        ERROR_MIN = -10,

        ERROR_INSTALL_PACKAGE_COMPLETE = -3,

        ERROR_RESTORE_COMPLETE = -2,

        ERROR_BACKUP_COMPLETE = -1,

        ERROR_NO = 0,

        ERROR_INVALID_PARAM = 1,

        ERROR_BACKUPRESTORE_OPERATORING = 2,

        ERROR_ADB_FILE_NOT_EXIST = 3,

        ERROR_FAIL_TO_CREATE_PROCESS = 4,

        ERROR_APK_FILE_CANNOT_FOUND = 5,

        ERROR_FILE_OPEN_FAILED = 6,

        ERROR_FAIL_TO_PARSE_JSON = 7,

        ERROR_JSON_DATA_INVALID = 8,

        ERROR_ADB_INSTALL_FAILED_VERSION_DOWNGRADE = 9,

        ERROR_ADB_INSTALL_FAILED_USER_RESTRICTED = 10,

        ERROR_ADB_DEVICE_NOT_FOUND = 11,

        ERROR_PACKAGE_NOT_EXIST = 12,

        ERROR_FAIL_TO_READ_PIPE = 13,

        ERROR_READFILE_NO_RESULT = 14,

        ERROR_STOP_OPERATOR = 15,

        ERROR_USRE_REJECT_BACKUPRESTORE = 16,

        ERROR_BACKUPRESTORE_TIMEOUT = 17,

        ERROR_ADB_UNKNOWN_ERROR = 18,

        ERROR_ORIGIAL_APK_NOT_EXIST = 19,

        ERROR_BACKUP_FAILED_UNKNOWN = 20,

        ERROR_APK_UNINSTALL = 21,

        ERROR_INSTALL_APK_FAILED_UNKNOWN = 22,

        ERROR_FAIL_TO_CREATE_PIPE = 23,

        ERROR_FAIL_TO_CHANGE_FILE_MODE = 24,

        ERROR_ADB_INSTALL_PARSE_FAILED_NO_CERTIFICATES = 25,

        ERROR_OPPO_INSTALL_APK_FAILED = 26,

        ERROR_ADB_INSTALL_UNKNOW_ERROR = 27,

        ERROR_BUSYBOX_NOT_FOUND = 28,

        ERROR_DEVICE_NO_SUCH_FILE = 29,

        /// <summary>
        /// 备份文件在压缩之前不完整
        /// </summary>
        ERROR_BACKUP_FILE_NOT_COMPLETE = 30
    };


    public partial class AndroidWhatsAppBackupAndRestore
    {
        /// <summary>
        /// Static, and reassigned by every constructor call, so it points at the most recently
        /// built instance.
        /// </summary>
        public static AndroidWhatsAppBackupAndRestore g_instance;
        private AndroidProc.DeviceBaseInfo m_device;
        /// <summary>
        /// Raw pointer to native data; the constructor sets it to null.
        /// </summary>
        private unsafe Json.Value* m_pBackupJson;

        /// <summary>
        /// 设置备份密码
        /// </summary>
        public int SetPassword(string password)
        {
            // The password travels only in the string argument; nothing checks it on this side.
            return SetOperatorParam(CLISetType.SetBackupPassword, CLIOperatorTypeAfterFail.MaxOperatorTypeAfterFail, password);
        }

        /// <summary>
        /// 重试
        /// </summary>
        public int RetryAfterFailed()
        {
            return SetOperatorParam(CLISetType.SetOperatorAfterFail, CLIOperatorTypeAfterFail.RetryOperator, string.Empty);
        }

        /// <summary>
        /// 设备重启后连接
        /// </summary>
        public int SetDeviceReconnected( AndroidProc.DeviceBaseInfo info )
        {
            // Stored before the call, so m_device already holds the new device when
            // SetOperatorParam runs.
            m_device = info;
            return SetOperatorParam(CLISetType.SetDeviceConnect, CLIOperatorTypeAfterFail.MaxOperatorTypeAfterFail, string.Empty);
        }

        /// <summary>
        /// 停止备份
        /// </summary>
        public int Stop()
        {
            // Same setting as RetryAfterFailed but with the opposite choice; both pass an empty
            // string.
            return SetOperatorParam(CLISetType.SetOperatorAfterFail, CLIOperatorTypeAfterFail.StopOperator, string.Empty);
        }

        public void StopBackupWhatsApp()
        {
            // Unlike Stop, this calls Module1 directly and returns no status code.
            Module1.Stop();
        }

        public void RedisplayBackup()
        {
            Module1.RedisplayBackupRestore();
        }

        public event RequestDeviceRebootCompleteEventHandler RequestDeviceRebootCompleteEvent;

        protected void raise_RequestDeviceRebootCompleteEvent(object value0, Func<AndroidProc.DeviceBaseInfo, int> value1)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null to invoke. With no subscribers nothing happens. The other raise
            // methods follow the same pattern.
            var cPP = RequestDeviceRebootCompleteEvent;
            if (cPP != null)
            {
                cPP(value0, value1);
            }
        }

        public event RequestBackupPasswordEventHandler RequestBackupPasswordEvent;

        protected void raise_RequestBackupPasswordEvent(object value0, [MarshalAsAttribute(UnmanagedType.U1)] bool value1, Func<string, int> value2)
        {
            var cPO = RequestBackupPasswordEvent;
            if (cPO != null)
            {
                cPO(value0, value1, value2);
            }
        }

        public event OperationAdvanceEventHandler OperationAdvanceEvent;

        protected void raise_OperationAdvanceEvent(object value0, CLIOperatorType value1)
        {
            var cPN = OperationAdvanceEvent;
            if (cPN != null)
            {
                cPN(value0, value1);
            }
        }

        public event OperationEventHandler OperationEvent;

        protected void raise_OperationEvent(object value0, CLIOperatorNotificationType value1)
        {
            var cPM = OperationEvent;
            if (cPM != null)
            {
                cPM(value0, value1);
            }
        }

        public event OperationFailedEventHandler OperationFailedEvent;

        protected void raise_OperationFailedEvent(object value0, CLIOperatorType value1, BackupRestoreErrorType value2)
        {
            var cPL = OperationFailedEvent;
            if (cPL != null)
            {
                cPL(value0, value1, value2);
            }
        }

        public unsafe AndroidWhatsAppBackupAndRestore(AndroidProc.DeviceBaseInfo device)
        {
            g_instance = this;
            m_device = device;
            m_pBackupJson = null;
        }
    }
}

/// <summary>
/// 字符串转换
/// </summary>
class StringConverter
{
    /// <summary>
    /// 把utf-16转csharp字符串
    /// </summary>
    static unsafe public string ToCSharpString(std.et* src)
    {
        // By default the characters are read in place at src. When the uint at byte offset 20 is 8
        // or more, the first pointer-sized field is read as the address of the characters instead.
        // new string(char*) stops at the first null char. For example, a value of 5 at that offset
        // keeps d at src.
        char* d = (char*)src;
        if (8U <= *(uint*)((byte*)src + 20))
        {
            d = *(char**)src;
        }
        return (new string(d));
    }

    static unsafe public string ToCSharpString(std.dq* src, uint codePage)
    {
        // The byte count comes from offset 16; a count of zero returns an empty string without
        // touching the data.
        uint size = *(uint*)((byte*)src + 16);
        if (size == 0)
            return "";
        uint i;
        byte[] buffer = new byte[size];
        for (i = 0; i < size; ++i)
        {
            sbyte* ptr1 = (sbyte*)src;
            // Makes the same inline-or-pointer choice as the UTF-16 overload, but with threshold
            // 0x10 at offset 0x14 (20), and repeats it for every byte.
            uint* x = (uint*)((byte*)src + 0x14);
            if (0x10U <= *x)
                ptr1 = *(sbyte**)src;
            buffer[i] = (byte)*(ptr1 + i);

        }
        // Example: size 3 and codePage 65001 copy three bytes and decode them as UTF-8. codePage 0
        // uses ASCII, where bytes above 127 decode to '?'.
        switch(codePage)
        {
            case 0:
                return System.Text.Encoding.ASCII.GetString(buffer);
            case 65000:
                return System.Text.Encoding.UTF7.GetString(buffer);
            case 65001:
                return System.Text.Encoding.UTF8.GetString(buffer);
        }
        // Any other code page, such as 936, reaches this throw; a size of zero returns earlier,
        // whatever the code page.
        throw new Exception("编码转换未实现");
    }
};
