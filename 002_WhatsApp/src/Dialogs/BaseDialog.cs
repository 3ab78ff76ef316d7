using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TS.UI.Controls;

namespace WhatsApp.Dialogs
{
    public class BaseDialog : ModernWindow, ILocalization
    {
        protected string softwareName = string.Empty;
        private ResourceDictionary _currentRd;

        public BaseDialog()
        {
            this.softwareName = "UltData - Android Data Recovery";
            this.Title = this.softwareName;
            this.FontFamily = new FontFamily("Tahoma");
        }

        /// <summary>
        /// Reuses the merged dictionary whose Source contains "Languages". Setting Source inside
        /// BeginInit/EndInit reloads it in place. Example: "en" gives
        /// "/WhatsApp;component/Languages/en.xaml".
        /// </summary>
        public void OnLanguageChanged(string languageName)
        {
            var dictionaries = this.Resources.MergedDictionaries;
            string uriString = string.Format("/WhatsApp;component/Languages/{0}.xaml", languageName);
            _currentRd = dictionaries.FirstOrDefault(p => p.Source.OriginalString.Contains("Languages"));
            if (_currentRd == null)
            {
                _currentRd = new ResourceDictionary()
                {
                    Source = new Uri(uriString, UriKind.RelativeOrAbsolute)
                };
                dictionaries.Add(_currentRd);
            }
            else
            {
                _currentRd.BeginInit();
                _currentRd.Source = new Uri(uriString, UriKind.RelativeOrAbsolute);
                _currentRd.EndInit();
            }
        }

        /// <summary>
        /// A missing key returns the key itself, so untranslated text shows as its key rather than
        /// as an empty string.
        /// </summary>
        public string GetRDString(string key)
        {
            if (_currentRd != null && _currentRd.Contains(key))
            {
                return _currentRd[key].ToString();
            }
            return key;
        }
    }
}
