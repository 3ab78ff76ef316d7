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
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : UserControl, IClosing, ILocalization,ICleanup
    {
        private ModernFrame _Frame;
        private WhatsApp.ViewModels.BaseViewModel _currentViewModel;
        private UserControl _currentView;
        string languageReg = string.Empty;

        public MainView()
        {
            InitializeComponent();
            // Reads the installer's language from the registry and defaults it to "en" when
            // absent.
            languageReg = RegistryHelper.GetRegistryData(Registry.LocalMachine, "SoftWare\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{UltData - Android Data Recovery}_is1", "Inno Setup: Language");
            LogHelper.WriteLog("mianView", "SoftWare\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\UltData - Android Data Recovery");
            if (languageReg == null || languageReg == "")
            {
                languageReg = "en";
            }
            // Published to LanguageHelper so code reading CurrentLanguageName sees the same
            // language as the pages.
            LanguageHelper.CurrentLanguageName = languageReg;
            LogHelper.WriteLog("mianView", "languageReg:" + languageReg);
            LogHelper.WriteLog("mianView", "CurrentLanguageName:" + LanguageHelper.CurrentLanguageName);


            DispatcherHelper.Initialize();
            try
            {
                // Only a return of 0 is logged as success. Other results are ignored, and
                // exceptions are logged so the view is still built.
                if (0 == Manager.ConnectManager.GetInstance().StartDeviceConnect(false))
                {
                    LogHelper.WriteLog("MainView", "Start Success !!!");
                }
            }
            catch (Exception ex)
            {
                string LogInfo = string.Format("MainView.MainView StartDeviceConnect exception {0}.", ex.Message);
                LogHelper.WriteLog("MainView", LogInfo);
            }
        }

        private void PART_ContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Navigation errors are logged and swallowed rather than thrown out of the frame's
            // event.
            try
            {
                if (_Frame == null)
                {
                    _Frame = (sender as ModernFrame);
                }

                UserControl previousView = _currentView;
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

                    if (_currentViewModel != null)
                    {
                        _currentViewModel.OnDeactive();
                        _currentViewModel = null;
                        // The page left behind lets go of its model; the new page keeps its own
                        // DataContext unless a model is found below.
                        previousView.DataContext = null;
                    }

                    _currentViewModel = this.GetViewModel(e.Source);
                    if (_currentViewModel != null)
                    {
                        _currentView.Loaded += TargetView_Loaded;
                        // Unlike GuideView, any existing DataContext is always replaced with the
                        // new model.
                        _currentView.DataContext = _currentViewModel;
                        _currentViewModel.OnActive();
                    }
                }
            }
            catch (Exception ex)
            {

                LogHelper.WriteLog("PART_ContentFrame_Navigated", "Navigated failed", ex);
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
                e.Cancel = !_currentViewModel.CanNavigate;
                if (e.Cancel)
                {
                    LogHelper.WriteLog("ContentFrame_Navigating", "Navigating canceled.");
                }
            }
        }

        private void PART_ContentFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Failed navigations are only logged, and the frame is left on whatever it showed.
            LogHelper.WriteLog("ContentFrame_NavigationFailed", e.Error.Message, e.Error);
        }

        /// <summary>
        /// Maps "/Views/HomeView.xaml" to "WhatsApp.ViewModels.HomeViewModel". Returns null if the
        /// type is missing here or is not a BaseViewModel.
        /// </summary>
        private BaseViewModel GetViewModel(Uri view)
        {//"/Views/MainView.xaml"
            if (!string.IsNullOrEmpty(view.OriginalString))
            {
                string viewName = System.IO.Path.GetFileNameWithoutExtension(view.OriginalString);
                string viewModelName = "WhatsApp.ViewModels." + viewName + "Model";
                var Class = Type.GetType(viewModelName);
                LogHelper.WriteLog("GetViewModel", "viewModelName=" + viewModelName);
                var obj = Class == null ? null : System.Reflection.Assembly.GetAssembly(Class).CreateInstance(viewModelName);
                if (obj != null && obj is BaseViewModel)
                {
                    return (BaseViewModel)obj;
                }
                LogHelper.WriteLog("GetViewModel", "GetViewModel Failed.");
            }
            return null;
        }
        public bool OnWindowClosing()
        {

            // When the model's OnClosing returns true, the page and device connection are left
            // running and true goes back to the caller.
            bool needSave = false;
            if (_currentViewModel != null)
            {
                needSave = _currentViewModel.OnClosing();
            }

            if (!needSave)
            {
                if (_currentView != null)
                {
                    var rd = _currentView as BaseView;
                    if (rd != null)
                    {
                        rd.OnClosing();
                    }
                }
                //close android device on android assitant!
                Manager.ConnectManager.GetInstance().StopDeviceConnect();
                LogHelper.WriteLog("MainView", "StopDeviceConnect ！！");
            }

            return needSave;
        }

        public void OnLanguageChanged(string languageName)
        {
            languageReg = languageName;
            // Keeps LanguageHelper in step with the pages.
            LanguageHelper.CurrentLanguageName = languageReg;

            if (_currentView is BaseView)
            {
                (_currentView as BaseView).OnLanguageChanged(languageName);
            }
        }

        /// <summary>
        /// Deactivates the model and drops the references before stopping the device connection.
        /// </summary>
        public void Cleanup()
        {
            if (_currentViewModel != null)
            {
                _currentViewModel.OnDeactive();
            }
            _currentViewModel = null;
            _currentView = null;
            _Frame = null;
            // StopDeviceConnect can run here as well as in OnWindowClosing. Failures are only
            // logged, so cleanup never throws.
            try
            {
                Manager.ConnectManager.GetInstance().StopDeviceConnect();
            }
            catch (Exception ex)
            {
                string LogInfo = string.Format("MainView.MainView StopDeviceConnect exception {0}.", ex.Message);
                LogHelper.WriteLog("MainView.StopDeviceConnect", LogInfo);
            }
        }
    }
}
