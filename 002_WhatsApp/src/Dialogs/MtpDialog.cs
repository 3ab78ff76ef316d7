/*
 * Dialog that only builds its view and applies the current language's strings when constructed.
 * Its Closing and Loaded handlers are empty.
 */
using System.ComponentModel;
using System.Windows;
using WhatsApp.Helper;

namespace WhatsApp.Dialogs
{
	/// <summary>
	/// Interaction logic for MtpDialog.xaml
	/// </summary>
	public partial class MtpDialog : BaseDialogEx
	{
		public MtpDialog()
		{
			InitializeComponent();
			OnLanguageChanged(LanguageHelper.CurrentLanguageName);
		}

		private void ModernWindow_Closing(object sender, CancelEventArgs e)
		{
		}

		private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
