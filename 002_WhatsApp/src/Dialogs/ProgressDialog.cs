/*
 * Progress dialog driven by ProgressValue on a 0 to 100 scale, where each change updates both the
 * progress bar and a percent label. Cancel sets DialogResult to null and closes the window. On
 * close, StopCommand runs if the bar is not exactly 100, so cancelling and any other early close
 * both ask the owner to stop the work.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using WhatsApp.Helper;

namespace WhatsApp.Dialogs
{
	/// <summary>
	/// Interaction logic for ProgressDialog.xaml
	/// </summary>
	public partial class ProgressDialog : BaseDialog, IComponentConnector
	{
		/// <summary>
		/// Set by the owner. If it is null, closing early stops nothing.
		/// </summary>
		public static readonly DependencyProperty StopCommandProperty = DependencyProperty.Register("StopCommand", typeof(ICommand), typeof(ProgressDialog), new PropertyMetadata(null));

		public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(double), typeof(ProgressDialog), new PropertyMetadata(0.0, OnProgressValueProperty));

		public ICommand StopCommand
		{
			get
			{
				return (ICommand)GetValue(StopCommandProperty);
			}
			set
			{
				SetValue(StopCommandProperty, value);
			}
		}

		public double ProgressValue
		{
			get
			{
				return (double)GetValue(ProgressValueProperty);
			}
			set
			{
				SetValue(ProgressValueProperty, value);
			}
		}

		public ProgressDialog()
		{
			InitializeComponent();
			OnLanguageChanged(LanguageHelper.CurrentLanguageName);
		}

		private void Btn_cancel_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = null;
			Close();
		}

		/// <summary>
		/// Runs on every ProgressValue change, and casts to ProgressDialog so it does nothing for
		/// any other sender.
		/// </summary>
		private static void OnProgressValueProperty(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			ProgressDialog progressDialog = sender as ProgressDialog;
			if (progressDialog != null)
			{
				double num = (double)args.NewValue;
				progressDialog.pb_value.Value = num;
				// The value is divided by 100 because the P format multiplies by 100. For example,
				// 42.5 becomes 0.425 and shows as 42.5 percent in the current culture's format.
				progressDialog.tb_value.Text = string.Format("{0:P1}", num / 100.0);
			}
		}

		private void BaseDialog_Closed(object sender, EventArgs e)
		{
			// The comparison is exact, so any lower value such as 99.9 counts as unfinished and
			// triggers StopCommand.
			if (pb_value.Value != 100.0)
			{
				if (StopCommand != null)
				{
					StopCommand.Execute(null);
				}
			}
		}
	}
}
