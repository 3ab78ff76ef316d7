namespace WhatsApp.Views
{
    /// <summary>
    /// The backup's stages while the phone's WhatsApp data is backed up and decrypted.
    /// </summary>
    public partial class BackupWhatsAppDataView : BaseView
    {
        public BackupWhatsAppDataView()
        {
            InitializeComponent();
        }
    }
}
