namespace WhatsApp.Views
{
    /// <summary>
    /// The guide to turning USB debugging on, per phone brand.
    /// </summary>
    public partial class USBDebugGuideView : BaseView
    {
        public USBDebugGuideView()
        {
            InitializeComponent();
        }
    }
}
