namespace WhatsApp.Views
{
    /// <summary>
    /// The phone is connected and authorized: starts the backup.
    /// </summary>
    public partial class ConnectedView : BaseView
    {
        public ConnectedView()
        {
            InitializeComponent();
        }
    }
}
