/*
 * Guide dialog that applies the current language's strings when it is built. Its button only
 * closes the window, while the Closing handler sets DialogResult to true, so any close reports
 * true and not only the button.
 */
namespace WhatsApp.Dialogs
{
	/// <summary>
	/// Interaction logic for ManualBackupGuideDialog.xaml
	/// </summary>
	public partial class ManualBackupGuideDialog : BaseDialogEx
	{
		public ManualBackupGuideDialog()
		{
			InitializeComponent();
			OnLanguageChanged(WhatsApp.Helper.LanguageHelper.CurrentLanguageName);
		}

		private void ManualBackup_Clicked(object sender, global::System.Windows.RoutedEventArgs e)
		{
			base.Close();
		}

		private void BaseDialog_Loaded(object sender, global::System.Windows.RoutedEventArgs e)
		{
		}

		private void ModernWindow_Closing(object sender, global::System.ComponentModel.CancelEventArgs e)
		{
			base.DialogResult = true;
		}
	}
}
