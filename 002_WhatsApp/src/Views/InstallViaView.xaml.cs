namespace WhatsApp.Views
{
    /// <summary>
    /// Asks the user to turn on installing over USB (Xiaomi phones).
    /// </summary>
    public partial class InstallViaView : BaseView
    {
        public InstallViaView()
        {
            InitializeComponent();
        }
    }
}
