namespace WhatsApp.Models
{
    /// <summary>
    /// A completed backup: Path is the folder that holds one sub-folder per phone serial.
    /// </summary>
    public class BackupFileInfo
    {
        public string Path { get; set; }
    }

    /// <summary>
    /// What has been reported once for a phone. The connection pages key it by SerialKey and the
    /// data page by SerialNumber; both hold the phone's serial.
    /// </summary>
    public class RecordOnceInfo
    {
        public string SerialKey { get; set; }
        public string SerialNumber { get; set; }
        public bool FindDevice { get; set; }
        public bool CanConnect { get; set; }
        public bool WhatsAppDataBaseSizeReported { get; set; }
        public bool WhatsAppAttachementsSizeReported { get; set; }
    }
}
