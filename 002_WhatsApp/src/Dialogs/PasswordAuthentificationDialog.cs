/*
 * Dialog that collects a backup password and passes it to a callback supplied by the caller, while
 * listening for retry requests from an AndroidWhatsAppBackupAndRestore instance. On load it
 * subscribes to that instance's RequestBackupPasswordEvent, finds controls inside the
 * password_view template and builds a spinner animation, and it unsubscribes on unload. Submitting
 * sets Status to Busy and starts the spinner. An error-retry event sets Status to Error and clears
 * CanClose, and any edit to the text sets Status back to Normal.
 */
using NSAndroidWhatsAppBackupAndRestore;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using WhatsApp.Helper;
using WhatsApp.Protocols;

namespace WhatsApp.Dialogs
{
	/// <summary>
	/// Interaction logic for PasswordAuthentificationDialog.xaml
	/// </summary>
	public partial class PasswordAuthentificationDialog : BaseDialogEx, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		public static readonly DependencyProperty ImageDataProperty = DependencyProperty.Register("ImageData", typeof(BitmapImage), typeof(PasswordAuthentificationDialog), new PropertyMetadata(null));

		/// <summary>
		/// Receives the typed password. Its int result is not read.
		/// </summary>
		private System.Func<string, int> _SetPassword;

		/// <summary>
		/// These template parts stay null until ModernWindow_Loaded finds them, and they remain
		/// null if the template lacks them.
		/// </summary>
		private StackPanel enter_password_busy_notes;

		private Storyboard storyboard;

		private TextBox tb_password;

		private Image img_busying_status;

		private AndroidWhatsAppBackupAndRestore _AndroidWhatsAppBackupInstance;

		/// <summary>
		/// Bound via INotifyPropertyChanged. The setter raises PropertyChanged even when the new
		/// value equals the old one.
		/// </summary>
		private PasswordAuthentificationStatus status;

		public PasswordAuthentificationStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
				OnPropertyChanged("Status");
			}
		}

		public BitmapImage ImageData
		{
			get
			{
				return (BitmapImage)GetValue(ImageDataProperty);
			}
			set
			{
				SetValue(ImageDataProperty, value);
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

		/// <summary>
		/// Either argument may be null. A null instance means no retry events arrive, and a null
		/// callback means submitting only changes the status and the spinner.
		/// </summary>
		public PasswordAuthentificationDialog(AndroidWhatsAppBackupAndRestore androidWhatsAppBackupInstance, System.Func<string, int> SetPassword)
		{
			InitializeComponent();
			OnLanguageChanged(LanguageHelper.CurrentLanguageName);
			_AndroidWhatsAppBackupInstance = androidWhatsAppBackupInstance;
			_SetPassword = SetPassword;
		}

		private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (_AndroidWhatsAppBackupInstance != null)
			{
				_AndroidWhatsAppBackupInstance.RequestBackupPasswordEvent += RequestBackupPasswordEventHandler;
			}
			// FindName on the ContentTemplate needs the template applied to password_view, so
			// these lookups happen on Loaded rather than in the constructor.
			enter_password_busy_notes = (password_view.ContentTemplate.FindName("enter_password_busy_notes", password_view) as StackPanel);
			tb_password = (password_view.ContentTemplate.FindName("tb_password", password_view) as TextBox);
			// The spinner is built only when both the busy-notes panel and the image are found.
			// Otherwise storyboard stays null, and submitting skips starting it.
			if (enter_password_busy_notes != null)
			{
				img_busying_status = (password_view.ContentTemplate.FindName("img_busying_status", password_view) as Image);
				if (img_busying_status != null)
				{
					InitRotate();
				}
			}
		}

		private void ModernWindow_Closing(object sender, CancelEventArgs e)
		{
			LogHelper.WriteLog("PasswordAuthentificationDialog.ModernWindow_Closing", "Call ModernWindowClosing");
			ModernWindowClosing(sender, e);
			// The StopScanning request goes out only when DialogResult is true after
			// ModernWindowClosing has run.
			if (base.DialogResult.GetValueOrDefault())
			{
				Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "StopScanning", "CloseEncryptBackup");
			}
		}

		private void ModernWindow_UnLoaded(object sender, RoutedEventArgs e)
		{
			if (_AndroidWhatsAppBackupInstance != null)
			{
				_AndroidWhatsAppBackupInstance.RequestBackupPasswordEvent -= RequestBackupPasswordEventHandler;
			}
		}

		private void Remove_Password_Button_Clicked(object sender, RoutedEventArgs e)
		{
			Status = PasswordAuthentificationStatus.Busy;
			if (storyboard != null)
			{
				storyboard.Begin();
			}
			if (_SetPassword != null)
			{
				// tb_password is read without a null check, so this needs the template lookup in
				// Loaded to have found it.
				_SetPassword(tb_password.Text);
			}
			// Closing is allowed as soon as the password is handed off, and a later error-retry
			// event sets CanClose back to false.
			CanClose = true;
		}

		private void ModernWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter submits only when the box is non-empty, but the button path has no such check
			// and can pass an empty string.
			if (tb_password != null && !string.IsNullOrEmpty(tb_password.Text) && e.Key == Key.Return)
			{
				Remove_Password_Button_Clicked(sender, null);
			}
		}

		private void InitRotate()
		{
			// One turn from 0 to 360 degrees lasts 2 seconds and SpeedRatio 2.0 halves that, so
			// the image turns once per second and repeats forever.
			storyboard = new Storyboard();
			DoubleAnimation doubleAnimation = new DoubleAnimation();
			RotateTransform target = new RotateTransform();
			img_busying_status.RenderTransform = target;
			storyboard.RepeatBehavior = RepeatBehavior.Forever;
			storyboard.SpeedRatio = 2.0;
			doubleAnimation.From = 0.0;
			doubleAnimation.To = 360.0;
			doubleAnimation.Duration = new Duration(new System.TimeSpan(0, 0, 2));
			Storyboard.SetTarget(doubleAnimation, img_busying_status);
			// Targets the Angle of the RotateTransform just assigned to the image.
			Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("RenderTransform.Angle", new object[0]));
			storyboard.Children.Add(doubleAnimation);
		}

		public void RequestBackupPasswordEventHandler(object sender, bool isErrorRetry, System.Func<string, int> SetPassword)
		{
			string text = string.Format("isErrorRetry = {0}", isErrorRetry);
			LogHelper.WriteLog("PasswordAuthentificationDialog.RequestBackupPasswordEventHandler", text);
			// Only a retry changes the dialog, by showing the Error state and blocking close. A
			// first request is only logged.
			if (isErrorRetry)
			{
				Status = PasswordAuthentificationStatus.Error;
				CanClose = false;
			}
		}

		private void Tb_password_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Editing clears Error or Busy back to Normal, and the check avoids raising
			// PropertyChanged on every keystroke while already Normal.
			if (Status != PasswordAuthentificationStatus.Normal)
			{
				Status = PasswordAuthentificationStatus.Normal;
			}
		}
	}
}
