/*
 * Dialog whose button closes it with DialogResult true and whose hyperlink passes the key
 * "ReinstallWhatsAppURL" to Protocols.SendRequestSupportURL. Its Closing and Loaded handlers are
 * empty, so closing by any other means leaves DialogResult unset by this code.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using WhatsApp.Helper;
using WhatsApp.Protocols;

namespace WhatsApp.Dialogs
{
	/// <summary>
	/// Interaction logic for ReInstallOriginalWhatsAppDialog.xaml
	/// </summary>
	public partial class ReInstallOriginalWhatsAppDialog : BaseDialogEx, IComponentConnector
	{
		public ReInstallOriginalWhatsAppDialog()
		{
			InitializeComponent();
			OnLanguageChanged(LanguageHelper.CurrentLanguageName);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = true;
			Close();
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			Protocols.Protocols.SendRequestSupportURL("ReinstallWhatsAppURL");
		}

		private void ModernWindow_Closing(object sender, CancelEventArgs e)
		{
		}

		private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
