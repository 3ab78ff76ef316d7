namespace WhatsApp.Views
{
    /// <summary>
    /// Asks the user to allow USB debugging on the phone.
    /// </summary>
    public partial class AuthorizeView : BaseView
    {
        public AuthorizeView()
        {
            InitializeComponent();
        }
    }
}
