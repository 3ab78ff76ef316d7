using AndroidProc;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WhatsApp.Helper;
using WhatsApp.Manager;

namespace WhatsApp.Dialogs
{
	/// <summary>
	/// Interaction logic for NotConnectDialog.xaml
	/// </summary>
	public partial class NotConnectDialog : BaseDialogEx, INotifyPropertyChanged
	{
		private string deviceDisconnect = string.Empty;

		public string DeviceDisconnect
		{
			get
			{
				return deviceDisconnect;
			}
			set
			{
				deviceDisconnect = value;
				OnPropertyChanged("DeviceDisconnect");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public NotConnectDialog()
		{
			InitializeComponent();
			OnLanguageChanged(LanguageHelper.CurrentLanguageName);
			// The notice is built once, from whichever device ConnectManager reports when the
			// dialog is constructed. It is not refreshed afterwards.
			string text = string.Empty;
			text = GetRDString("android_device_disconnected_text_tips");
			// The localized string must hold a {0} slot. It is filled as Manufacture(Model):
			// Manufacture "Maker" and Model "M1" give "Maker(M1)", and no device gives "".
			text = string.Format(text, ConnectManager.GetInstance().DisplayDevice);
			tb_deviceDisconnect.Text = text;
		}

		private void Button_Ok_Click(object sender, RoutedEventArgs e)
		{
			CanClose = true;
			Close();
		}

		private void ModernWindow_Closing(object sender, CancelEventArgs e)
		{
		}

		private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
