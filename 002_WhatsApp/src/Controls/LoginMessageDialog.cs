using System.Windows;
using TS.UI.Controls;
using MessageBoxButton = TS.UI.Controls.MessageBoxButton;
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
            LoginMessageDialog win = new LoginMessageDialog
            {
                Title = title,
                Content = new BBCodeBlock { BBCode = text, TextWrapping = TextWrapping.Wrap }
            };
            if (owner != null)
            {
                win.Owner = owner;
            }
            win.SetIcon(image);
            win.SetButtonStyle(MessageBoxButton.OK);
            win.Buttons = GetButtons(win, MessageBoxButton.OK);
            foreach (var btn in win.Buttons)
            {
                btn.Content = txtButton;
            }
            outDialog = win;
            win.ShowDialog();
            return win.MessageBoxResult;
        }
    }
}
