using AndroidProc;
using System;
using System.Windows;
using System.Windows.Threading;
using TS.UI.Presentations;
using WhatsApp.Helper;
using System.ComponentModel;

namespace WhatsApp.Dialogs
{
    /// <summary>
    /// DebugGuideDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DebugGuideDialog : BaseDialogEx, INotifyPropertyChanged
    {
        MtpDialog _mtpDialog;
        private string strDialogModelSelect = string.Empty;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #region Property
        bool isDialogShowModelText;
        public bool IsDialogShowModelText
        {
            set
            {
                isDialogShowModelText = value;
                OnNotifyPropertyChanged("IsDialogShowModelText");
            }
            get
            {
                return isDialogShowModelText;
            }
        }

        bool isDialogShowSuccessText;
        public bool IsDialogShowSuccessText
        {
            set
            {
                isDialogShowSuccessText = value;
                OnNotifyPropertyChanged("IsDialogShowSuccessText");
            }
            get
            {
                return isDialogShowSuccessText;
            }
        }

        bool isDialogShowSelectedText;
        public bool IsDialogShowSelectedText
        {
            set
            {
                isDialogShowSelectedText = value;
                OnNotifyPropertyChanged("IsDialogShowSelectedText");
            }
            get
            {
                return isDialogShowSelectedText;
            }
        }

        public string StrDialogModelSelect
        {
            set
            {
                strDialogModelSelect = value;
                OnNotifyPropertyChanged("StrDialogModelSelect");
            }
            get
            {
                return strDialogModelSelect;
            }
        }
      
        #endregion

        #region Constructors

        /// <summary>
        /// The selection starts as the lowercased manufacturer, or "more" when the manufacturer is
        /// null. With no connected device it stays empty. Every property is set before DataContext
        /// is assigned, so the bindings read the final values.
        /// </summary>
        public DebugGuideDialog()
        {
            if (WhatsApp.Manager.ConnectManager.GetInstance().GetCurrentInfo() != null)
            {
                if (WhatsApp.Manager.ConnectManager.GetInstance().GetCurrentInfo().Manufacture != null)
                {
                    StrDialogModelSelect = WhatsApp.Manager.ConnectManager.GetInstance().GetCurrentInfo().Manufacture.ToLower();
                }
                else
                {
                    StrDialogModelSelect = "more";
                }
            }
            IsDialogShowModelText = true;
            IsDialogShowSuccessText = true;
            // The selected-model text is hidden only for "more". An empty selection with no device
            // still shows it.
            if (StrDialogModelSelect == "more")
            {
                IsDialogShowSelectedText = false;
            }
            else
            {
                IsDialogShowSelectedText = true;
            }

            InitializeComponent();
            OnLanguageChanged(LanguageHelper.CurrentLanguageName);
            this.DataContext = this;
        }

        #endregion

        #region Model

        /// <summary>
        /// A new command is returned on every get. The parameter is the chosen model name and must
        /// not be null, because ToString is called on it. The visibility flags change before the
        /// selection, which is what picks the template.
        /// </summary>
        public RelayCommand DialogModelChangeCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    string str = p.ToString();
                    IsDialogShowModelText = true;
                    IsDialogShowSuccessText = true;
                    if (str == "more")
                    {
                        IsDialogShowSelectedText = false;
                    }
                    else
                    {
                        IsDialogShowSelectedText = true;
                    }
                    StrDialogModelSelect = p.ToString();
                });
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Shown modally over the main window. The field is set only while the dialog is open, so
        /// Closing can close it.
        /// </summary>
        private void btn_MtpShow(object sender, RoutedEventArgs e)
        {
            if (_mtpDialog == null)
            {
                _mtpDialog = new MtpDialog();
            }

            _mtpDialog.Owner = Application.Current.MainWindow;
            _mtpDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _mtpDialog.ShowDialog();

            _mtpDialog = null;
        }

        private void More_Guide_Click(object sender, RoutedEventArgs e)
        {
            StrDialogModelSelect = "more";
            IsDialogShowSelectedText = false;
            IsDialogShowModelText = true;
            IsDialogShowSuccessText = true;

        }

        /// <summary>
        /// "brand" hides the model and success texts and selects brandTemplate.
        /// </summary>
        private void Model_Guide_Click(object sender, RoutedEventArgs e)
        {
            IsDialogShowModelText = false;
            IsDialogShowSuccessText = false;
            StrDialogModelSelect = "brand";
        }

        /// <summary>
        /// Closes an open MTP dialog before the stop confirmation is shown.
        /// </summary>
        private void ModernWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_mtpDialog != null)
            {
                _mtpDialog.Close();
                _mtpDialog = null;
            }

            ModernWindowClosing(sender, e);
        }
        #endregion

        private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }

    /// <summary>
    /// Maps the selection string to the resource "&lt;value&gt;Template", looked up from the
    /// enclosing DebugGuideDialog. Example: "more" gives moreTemplate. Unknown names fall back to
    /// moreTemplate. With no item, container or enclosing dialog, the base result is used.
    /// </summary>
    public class DialogModelTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            var t = base.SelectTemplate(item, container);
            if (item == null||container==null)
            {
                return t;
            }
            var x = TS.UI.Presentations.VisualTreeHelperEx.GetParentObject<DebugGuideDialog>(container);
            if (x == null)
            {
                return t;
            }
            string strTemplateName = item.ToString() + "Template";
            try
            {
            t = (DataTemplate)x.TryFindResource(strTemplateName);
            if (t == null)
            {
              t = (DataTemplate)x.TryFindResource("moreTemplate");
            }
            }
            catch
            {
               // TryFindResource returns null rather than throwing when the key is missing. This
               // path handles a resource that is not a DataTemplate and so fails the cast.
               t = (DataTemplate)x.TryFindResource("moreTemplate");
            }
            return t;
        }
    }
}
