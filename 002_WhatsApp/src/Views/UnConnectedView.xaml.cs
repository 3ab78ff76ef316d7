namespace WhatsApp.Views
{
    /// <summary>
    /// The start page: waits for a phone to be connected.
    /// </summary>
    public partial class UnConnectedView : BaseView
    {
        public UnConnectedView()
        {
            InitializeComponent();
        }
    }
}
