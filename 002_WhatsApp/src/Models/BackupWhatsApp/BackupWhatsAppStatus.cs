/*
 * Defines the enums for the backup flow: the stages, the status of each stage, the overall backup
 * mode, the device reboot state, the connection-filter state and whether a reconnect notice was
 * given. BackupingStageStatus drives ProgressIndicationControl, where Execute spins its indicator
 * and Successed stops it.
 */
namespace WhatsApp.Models.BackupWhatsApp
{
    public enum BackupingStages
    {
        Unknown,
        BackupAndUninstallApp,
        RestallApp,
        BackupAppData,
        ReInstallOriginalApp,
        Decoding
    }

    public enum BackupingStageStatus
    {
        Unknown,
        Waitting,
        Execute,
        Successed
    }

    public enum BackupWhatsAppMode
    {
        Default,
        Backuping,
        Success,
        Failed,
        Completed
    }

    public enum DeviceRebootStatus
    {
        Unknown,
        Rebooting,
        RebootCompleted,
        DeviceRebootStatusMax
    }

    public enum FilterDeviceConnectStatuc
    {
        UnKnown,
        Enable,
        Disable,
        FilterDeviceConnectStatucMax
    }

    public enum NotifyReconnectFlag
    {
        Unknown,
        UnNotify,
        Notified
    }
}
