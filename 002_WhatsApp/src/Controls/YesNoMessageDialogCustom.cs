/*
 * Shows a modal two-button message box whose two captions the caller supplies, and returns the
 * dialog's MessageBoxResult once it closes. Both ShowMessage overloads follow the same steps. Each
 * builds the dialog with a title and a wrapped BBCode body, sets the owner when one is given, then
 * the icon, the two button styles and the button list. It then fills in the captions and blocks in
 * ShowDialog. BuyButton carries MessageBoxResult.Yes and RegisterButton carries
 * MessageBoxResult.No. Both are created lazily and cached, so the styled, enumerated and captioned
 * buttons are the same two objects.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TS.UI.Controls;
using MessageBoxButton = TS.UI.Controls.MessageBoxButton;
using MessageBoxResult = TS.UI.Controls.MessageBoxResult;



namespace WhatsApp.Controls
{
    public class YesNoMessageDialogCustom : MessageDialog
    {
        // Fields
        private Button buyButton;
        /// <summary>
        /// The No-result button, exposed as RegisterButton.
        /// </summary>
        private Button registerButton;

        // Properties
        public Button BuyButton
        {
            get
            {
                if (this.buyButton == null)
                {
                    // The initial caption comes from the btn_yes resource; ShowMessage replaces it.
                    this.buyButton = base.CreateCloseDialogButton(Application.Current.FindResource("btn_yes").ToString(), true, false, MessageBoxResult.Yes);
                }
                return this.buyButton;
            }
        }

        public Button RegisterButton
        {
            get
            {
                if (this.registerButton == null)
                {
                    // Starts with the btn_no caption; ShowMessage overwrites it with txt2Button.
                    this.registerButton = base.CreateCloseDialogButton(Application.Current.FindResource("btn_no").ToString(), true, false, MessageBoxResult.No);
                }
                return this.registerButton;
            }
        }

        // Methods
        protected static IEnumerable<Button> GetButtons(YesNoMessageDialogCustom owner, MessageBoxButton button)
        {
            // The button argument is not consulted; the Yes button is always yielded first, then
            // the No button.
            yield return owner.BuyButton;
            yield return owner.RegisterButton;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        protected override void SetButtonStyle(MessageBoxButton button)
        {

            // Styles are applied only for YesNo, which both ShowMessage overloads pass; the Yes
            // button shares the OK dialog's button style.
            if (button == MessageBoxButton.YesNo)
            {
                this.BuyButton.Style = Application.Current.TryFindResource("messageDialog_okButtonStyle") as Style;
                this.RegisterButton.Style = Application.Current.TryFindResource("messageDialog_noButtonStyle") as Style;
            }
        }

        /// <summary>
        /// As with the OK dialog, outDialog is assigned before ShowDialog, so the caller can close
        /// the box while it is open.
        /// </summary>
        public static MessageBoxResult ShowMessage(string text, string title, string txt1Button, string txt2Button, MessageBoxImage image, out YesNoMessageDialogCustom outDialog, Window owner = null)
        {
            YesNoMessageDialogCustom dialog = new YesNoMessageDialogCustom
            {
                Title = title,
                Content = new BBCodeBlock { BBCode = text, TextWrapping = TextWrapping.Wrap }
            };
            var win = dialog;
            if (owner != null)
            {
                win.Owner = owner;
            }
            win.SetIcon(image);
            win.SetButtonStyle(MessageBoxButton.YesNo);
            // The iterator is re-run on every enumeration, but it yields the cached buttons, so
            // the caption loop edits the buttons that are displayed.
            win.Buttons = YesNoMessageDialogCustom.GetButtons(win, MessageBoxButton.YesNo);
            foreach (var btn in win.Buttons)
            {
                // The Yes button gets txt1Button, and every other button gets txt2Button.
                if (btn == win.BuyButton)
                {
                    btn.Content = txt1Button;
                }
                else
                {
                    btn.Content = txt2Button;
                }
            }
            outDialog = win;
            win.ShowDialog();

            return win.MessageBoxResult;
        }

        /// <summary>
        /// Repeats the steps of the overload above without handing the dialog to the caller, who
        /// can then only wait for the result.
        /// </summary>
        public static MessageBoxResult ShowMessage(string text, string title, string txt1Button, string txt2Button, MessageBoxImage image, Window owner = null)
        {
            YesNoMessageDialogCustom dialog = new YesNoMessageDialogCustom
            {
                Title = title,
                Content = new BBCodeBlock { BBCode = text, TextWrapping = TextWrapping.Wrap }
            };

            var win = dialog;
            if (owner != null)
            {
                win.Owner = owner;
            }
            win.SetIcon(image);
            win.SetButtonStyle(MessageBoxButton.YesNo);
            win.Buttons = YesNoMessageDialogCustom.GetButtons(win, MessageBoxButton.YesNo);
            foreach (var btn in win.Buttons)
            {
                if (btn == win.BuyButton)
                {
                    btn.Content = txt1Button;
                }
                else
                {
                    btn.Content = txt2Button;
                }
            }
            win.ShowDialog();

            return win.MessageBoxResult;
        }
    }
}
