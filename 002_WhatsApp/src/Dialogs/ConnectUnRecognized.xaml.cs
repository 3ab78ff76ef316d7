/*
 * Dialog that logs the current language name when built, passes it to OnLanguageChanged, and
 * closes when OK is clicked; its closing and loaded handlers do nothing.
 */
using System.Windows;
using System.ComponentModel;

namespace WhatsApp.Dialogs
{
    public partial class ConnectUnRecognized : BaseDialogEx
    {
        #region Methods
        public ConnectUnRecognized()
        {
            InitializeComponent();
            Helper.LogHelper.WriteLog("ConnectUnRecognized", "CurrentLanguageName:" + Helper.LanguageHelper.CurrentLanguageName);
            // Runs after InitializeComponent, so the elements built from the markup already exist
            // when the language is applied.
            OnLanguageChanged(Helper.LanguageHelper.CurrentLanguageName);
        }

        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ModernWindow_Closing(object sender, CancelEventArgs e)
        {
        }

        private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
