/*
 * Holds the display state of the USB-debugging guide page. StrModelSelect names the brand whose
 * instructions are picked, and four flags show or hide the model text, success text, selected text
 * and back button. On activation it preselects the lowercased manufacturer of the current device,
 * falling back to "more" when no device or manufacturer is known. The commands then switch to
 * another brand, to the "more" list, or back to the brand list.
 */
using AndroidProc;
using System;
using System.Windows;
using TS.UI.Controls;
using TS.UI.Presentations;
using WhatsApp.Helper;
using WhatsApp.Manager;
using WhatsApp.Protocols;
using WhatsApp.Views;
using WhatsApp.Controls;

namespace WhatsApp.ViewModels
{
    public class USBDebugGuideViewModel : BaseViewModel
    {
        private bool isShowModelText;
        private bool isShowSuccessText;
        private bool isShowSelectedText;
        private bool isShowBackButton;

        public bool IsShowModelText
        {
            get { return this.isShowModelText; }
            set
            {
                this.isShowModelText = value;
                this.OnPropertyChanged("IsShowModelText");
            }
        }

        public bool IsShowSuccessText
        {
            get { return this.isShowSuccessText; }
            set
            {
                this.isShowSuccessText = value;
                this.OnPropertyChanged("IsShowSuccessText");
            }
        }

        public bool IsShowSelectedText
        {
            get { return this.isShowSelectedText; }
            set
            {
                this.isShowSelectedText = value;
                this.OnPropertyChanged("IsShowSelectedText");
            }
        }

        public bool IsShowBackButton
        {
            get { return this.isShowBackButton; }
            set
            {
                this.isShowBackButton = value;
                this.OnPropertyChanged("IsShowBackButton");
            }
        }

        private string strModelSelect = string.Empty;
        public string StrModelSelect
        {
            get
            {
                return strModelSelect;
            }
            set
            {
                strModelSelect = value;
                this.OnPropertyChanged("StrModelSelect");
            }
        }

        public RelayCommand ModelChangeCommand
        {
            get
            {
                // The parameter must be non-null, since p.ToString() is called on it.
                return new RelayCommand(p =>
                {
                    string type = p.ToString();

                    // Any pick shows the model text, success text and back button. The selected
                    // text appears only for a named brand: a parameter of "more" hides it, and any
                    // other value shows it.
                    this.IsShowModelText = true;
                    this.IsShowSuccessText = true;
                    this.IsShowBackButton = true;

                    if (type == "more")
                    {
                        this.IsShowSelectedText = false;
                    }
                    else
                    {
                        this.IsShowSelectedText = true;
                    }
                    // The same string that chose the flags becomes the selection the page binds
                    // to.
                    StrModelSelect = p.ToString();
                });
            }
        }

        public RelayCommand BackModelChangeCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Going back hides the per-model parts and selects "brand". IsShowSelectedText
                    // is left at its previous value.
                    this.IsShowBackButton = false;
                    this.IsShowModelText = false;
                    this.IsShowSuccessText = false;
                    this.StrModelSelect = "brand";

                });
            }
        }

        public RelayCommand MoreModelCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Produces the same state as ModelChangeCommand with the parameter "more".
                    StrModelSelect = "more";
                    this.IsShowBackButton = true;
                    this.IsShowSelectedText = false;
                    this.IsShowModelText = true;
                    this.IsShowSuccessText = true;
                });
            }
        }


        public override void OnActive()
        {
            Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "EnterUSBGuidePage", "");

            if (ConnectManager.GetInstance().GetCurrentInfo() != null)
            {
                if (ConnectManager.GetInstance().GetCurrentInfo().Manufacture != null)
                {
                    // Lowercasing lets a manufacturer reported in any letter case match a
                    // lowercase brand key.
                    StrModelSelect = ConnectManager.GetInstance().GetCurrentInfo().Manufacture.ToLower();
                }
                else
                {
                    StrModelSelect = "more";
                }
            }
            else
            {
                StrModelSelect = "more";
            }
          
            // The flag logic repeats ModelChangeCommand, so the page opens as if the device's
            // brand, or "more", had just been picked.
            this.IsShowModelText = true;
            this.IsShowSuccessText = true;
            this.IsShowBackButton = true;

            if (StrModelSelect == "more")
            {
                this.IsShowSelectedText = false;
            }
            else
            {
                this.IsShowSelectedText = true;
            }
            
            // CanNavigate is set before base.OnActive runs.
            CanNavigate = true;
            base.OnActive();
        }

    }
}
