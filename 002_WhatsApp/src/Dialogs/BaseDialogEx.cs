using System;
using System.ComponentModel;
using System.Windows;

namespace WhatsApp.Dialogs
{
    /// <summary>
    /// Dialogs that, unless CanClose is set, ask the user to confirm stopping the scan before they
    /// close.
    /// </summary>
    public class BaseDialogEx : BaseDialog
    {
        public bool CanClose { set; get; }
        public bool MessageDlgClosed = true;
        protected WhatsApp.Controls.YesNoMessageDialogCustom _messageDlg;

        public BaseDialogEx()
        {
            this.CanClose = false;
        }

        /// <summary>
        /// If CanClose is true, the window closes without asking and DialogResult is left alone.
        /// Yes sets DialogResult to true and lets the close go on. Any other answer cancels the
        /// close and reports it. If the message box throws, the error is logged and e.Cancel keeps
        /// its incoming value.
        /// </summary>
        protected void ModernWindowClosing(object sender, CancelEventArgs e)
        {
            Helper.LogHelper.WriteLog("BaseDialogEx.ModernWindowClosing", CanClose.ToString());
            if (this.CanClose)
            {
                return;
            }

            string strMessage = GetRDString("scan_app_stop_tip");
            TS.UI.Controls.MessageBoxResult yesNo = TS.UI.Controls.MessageBoxResult.None;
            try
            {
                // MessageDlgClosed is false only while the confirmation box is open.
                this.MessageDlgClosed = false;
                yesNo = WhatsApp.Controls.YesNoMessageDialogCustom.ShowMessage(strMessage, this.softwareName, GetRDString("btn_yes"), GetRDString("btn_no"), MessageBoxImage.Question, out _messageDlg, null);
                this.MessageDlgClosed = true;

                Helper.LogHelper.WriteLog("BaseDialogEx.ModernWindowClosing", yesNo.ToString());
                
                if (TS.UI.Controls.MessageBoxResult.Yes == yesNo)
                {
                    this.DialogResult = true;
                    e.Cancel = false;
                }
                else
                {
                    this.DialogResult = false;
                    e.Cancel = true;

                    Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "ScanningError", "TipWaittoScanComplete");
                }
            }
            catch (Exception ex) 
            {
                Helper.LogHelper.WriteLog("BaseDialogEx.ModernWindowClosing exception", ex.ToString());
            }

            _messageDlg = null;
        }

        /// <summary>
        /// Allows the dialog to be closed from code without asking. It also dismisses a
        /// confirmation box that is still open.
        /// </summary>
        public void SetCanClose()
        {
            CanClose = true;
            CloseMessageDlg();
        }

        // close exists message box context in this form.
        public void CloseMessageDlg()
        {
            // _messageDlg is cleared once the box returns, so this does nothing when no box is
            // open.
            if (null != _messageDlg)
            {
                MessageDlgClosed = true;
                this._messageDlg.Close();
            }
        }
    }
}
