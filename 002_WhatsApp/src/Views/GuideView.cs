using WhatsApp.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using TS.UI.Controls;
using TS.UI.Navigations;
using TS.UI.Presentations;
using WhatsApp.Helper;

namespace WhatsApp.Views
{
    /// <summary>
    /// GuideView.xaml 的交互逻辑
    /// </summary>
    public partial class GuideView : UserControl, ILocalization, IClosing
    {
        private ModernFrame _Frame;
        private WhatsApp.ViewModels.BaseViewModel _currentViewModel;
        private UserControl _currentView;
        string languageReg = string.Empty;
		
        public GuideView()
        {
            InitializeComponent();
            // Reads the installer's language from the registry. The value may be empty, so
            // navigation falls back to "en".
            languageReg = RegistryHelper.GetRegistryData(Registry.LocalMachine, "SoftWare\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{UltData - Android Data Recovery}_is1", "Inno Setup: Language");
        }

        private void PART_ContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            if (_Frame == null)
            {
                _Frame = (sender as ModernFrame);
            }

            _currentView = (sender as ModernFrame).Content as UserControl;
            LogHelper.WriteLog("MainView.PART_ContentFrame_Navigated", "Navigate to " + _currentView);
            if (_currentView != null)
            {
                //Set current language to new view.
                if (_currentView is BaseView)
                {

                    if (String.IsNullOrEmpty(languageReg))
                    {
                        languageReg = "en";
                    }

                    (_currentView as BaseView).OnLanguageChanged(languageReg);
                }

                // Deactivates the previous page model before the next one is created, so only one
                // model is active at a time.
                if (_currentViewModel != null)
                {
                    _currentViewModel.OnDeactive();
                    _currentViewModel = null;
                }

                _currentViewModel = this.GetViewModel(e.Source);
                if (_currentViewModel != null)
                {
                    // TargetView_Loaded removes itself after the first call, so OnViewLoad runs
                    // once per navigation.
                    _currentView.Loaded += TargetView_Loaded;

                    // A DataContext the page already has is kept, but the new model still receives
                    // OnActive.
                    if (_currentView.DataContext == null)
                    {
                        _currentView.DataContext = _currentViewModel;
                    }
                    _currentViewModel.OnActive();
                }
            }
        }

        private void TargetView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_currentViewModel != null)
            {
                _currentViewModel.OnViewLoad(_Frame);
                _currentView.Loaded -= TargetView_Loaded;
            }
        }

        private void PART_ContentFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (_currentViewModel != null)
            {
                // The active model can veto leaving its page.
                e.Cancel = !_currentViewModel.CanNavigate;
            }
        }

        private void PART_ContentFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
        }

        /// <summary>
        /// Finds the model by naming convention: "/Views/HomeView.xaml" maps to
        /// "WhatsApp.ViewModels.HomeViewModel". Returns null if that type is missing or is not a
        /// BaseViewModel.
        /// </summary>
        private BaseViewModel GetViewModel(Uri view)
        {//"/Views/MainView.xaml"
            if (!string.IsNullOrEmpty(view.OriginalString))
            {
                string viewName = System.IO.Path.GetFileNameWithoutExtension(view.OriginalString);
                string viewModelName = "WhatsApp.ViewModels." + viewName + "Model";

                // Type.GetType without an assembly name only searches this assembly and mscorlib,
                // so models must live here.
                var viewModelType = Type.GetType(viewModelName);
                var obj = viewModelType == null ? null : System.Reflection.Assembly.GetAssembly(viewModelType).CreateInstance(viewModelName);
                if (obj is BaseViewModel)
                {
                    return (BaseViewModel)obj;
                }
            }
            return null;
        }
        /// <summary>
        /// With no active model, this returns false.
        /// </summary>
        public bool OnWindowClosing()
        {
            if (_currentViewModel == null)
            {
                return false;
            }
            return _currentViewModel.OnClosing();
        }

        public void OnLanguageChanged(string languageName)
        {
            // Stored so pages opened later get the same language.
            languageReg = languageName;
            if (_currentView is BaseView)
            {
                (_currentView as BaseView).OnLanguageChanged(languageName);
            }
        }
    }
}
