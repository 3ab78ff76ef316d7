using System.Windows;
using MessageBoxResult = TS.UI.Controls.MessageBoxResult;

namespace WhatsApp.Controls
{
    /// <summary>
    /// The warning shown before a backup that WhatsApp's login will be asked for again. Only its OK
    /// button gives MessageBoxResult.OK; closing it otherwise gives None.
    /// </summary>
    public class LoginMessageDialog : OkMessageDialogCustom
    {
        public static MessageBoxResult ShowMessage(string text, string title, string txtButton, MessageBoxImage image, out LoginMessageDialog outDialog, Window owner = null)
        {
            LoginMessageDialog win = new LoginMessageDialog();
            win.Prepare(text, title, txtButton, image, owner);
            outDialog = win;
            win.ShowDialog();
            return win.MessageBoxResult;
        }
    }
}
