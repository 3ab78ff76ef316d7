/*
 * Offline-status dialog that logs the current language name and applies its strings. It sends one
 * request through Protocols.SendRequestGA when loaded and another when it closes with DialogResult
 * true. Cancel sets CanClose before closing.
 */
using System.Windows;
using System.Windows.Controls;
using WhatsApp.Helper;
using WhatsApp.Protocols;

namespace WhatsApp.Dialogs
{
	/// <summary>
	/// Interaction logic for OfflineDialog.xaml
	/// </summary>
	public partial class OfflineDialog : BaseDialogEx
	{
		public OfflineDialog()
		{
			InitializeComponent();
			LogHelper.WriteLog("OfflineDialog", "CurrentLanguageName:" + LanguageHelper.CurrentLanguageName);
			OnLanguageChanged(LanguageHelper.CurrentLanguageName);
		}

		private void Button_Cancel_Click(object sender, RoutedEventArgs e)
		{
			CanClose = true;
			Close();
		}

		private void ModernWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// ModernWindowClosing runs first, and only after it is DialogResult checked. A null or
			// false result sends no StopScanning request.
			ModernWindowClosing(sender, e);
			if (base.DialogResult.GetValueOrDefault())
			{
				Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "StopScanning", "offlinetoStopScan");
			}
		}

		private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "ScanningError", "ShowOfflineStatus");
		}
	}
}
