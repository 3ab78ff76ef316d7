/*
 * Shows a modal message box with a single OK button whose caption the caller supplies. Each
 * ShowMessage overload builds a new dialog and calls Prepare to set the title, the BBCode body,
 * the owner, the icon, the button style and the button list. It then blocks in ShowDialog and
 * returns the dialog's MessageBoxResult once the dialog closes. The OK button is created lazily on
 * first access and cached, so styling, enumeration and captioning all touch the same instance.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TS.UI.Controls;
using MessageBoxButton = TS.UI.Controls.MessageBoxButton;
using MessageBoxResult = TS.UI.Controls.MessageBoxResult;

namespace WhatsApp.Controls
{
    public class OkMessageDialogCustom : MessageDialog
    {
        // Fields
        private Button okButton;

        // Properties
        public Button Okbutton
        {
            get
            {
                // The button is built once and reused, so the style from SetButtonStyle and the
                // caption from Prepare land on the button that is shown; FindResource throws if
                // the btn_ok resource is absent.
                if (this.okButton == null)
                {
                    this.okButton = base.CreateCloseDialogButton(Application.Current.FindResource("btn_ok").ToString(), true, false, MessageBoxResult.OK);
                }
                return this.okButton;
            }
        }

        // Methods
        protected static IEnumerable<Button> GetButtons(OkMessageDialogCustom owner, MessageBoxButton button)
        {
            // The button argument is not consulted; the sequence yields only the cached OK button.
            yield return owner.Okbutton;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        protected override void SetButtonStyle(MessageBoxButton button)
        {

            if (button == MessageBoxButton.OK)
            {
                // TryFindResource gives null for a missing key, and a null Style leaves the button
                // on its default look.
                this.Okbutton.Style = Application.Current.TryFindResource("messageDialog_okButtonStyle") as Style;
            }
        }

        /// <summary>
        /// Sets the text, title, icon and the OK button's caption before the dialog is shown.
        /// </summary>
        protected void Prepare(string text, string title, string txtButton, MessageBoxImage image, Window owner)
        {
            this.Title = title;
            this.Content = new BBCodeBlock { BBCode = text, TextWrapping = TextWrapping.Wrap };
            if (owner != null)
            {
                this.Owner = owner;
            }
            this.SetIcon(image);
            this.SetButtonStyle(MessageBoxButton.OK);
            // Buttons receives a lazy iterator, but each pass over it returns the same cached
            // button, so the caption loop below edits the button the dialog displays.
            this.Buttons = GetButtons(this, MessageBoxButton.OK);
            foreach (var btn in this.Buttons)
            {
                // The caller's text replaces the btn_ok caption set when the button was created.
                btn.Content = txtButton;
            }
        }

        public static MessageBoxResult ShowMessage(string text, string title, string txtButton, MessageBoxImage image, out OkMessageDialogCustom outDialog, Window owner = null)
        {
            OkMessageDialogCustom win = new OkMessageDialogCustom();
            win.Prepare(text, title, txtButton, image, owner);
            outDialog = win;
            win.ShowDialog();
            return win.MessageBoxResult;
        }
        public static MessageBoxResult ShowMessage(string text, string title, string txtButton, MessageBoxImage image, Window owner = null)
        {
            OkMessageDialogCustom win = new OkMessageDialogCustom();
            win.Prepare(text, title, txtButton, image, owner);
            win.ShowDialog();
            return win.MessageBoxResult;
        }
    }
}
