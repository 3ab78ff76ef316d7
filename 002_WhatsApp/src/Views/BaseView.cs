using WhatsApp.Helper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WhatsApp.Views
{
    public class BaseView : UserControl
    {
        private ResourceDictionary _currentRd;

        public BaseView()
        {

        }

        public virtual void OnClosing()
        {

        }

        public virtual void OnLanguageChanged(string languageName)
        {
            var md = Resources.MergedDictionaries;
            string Url = String.Format("/WhatsApp;component/Languages/{0}.xaml", languageName);
            // Only one language dictionary stays merged: one whose source contains "Languages" is
            // re-pointed in place rather than adding a second.
            _currentRd = md.FirstOrDefault(p => p.Source.OriginalString.Contains("Languages"));
            if (_currentRd == null)
            {
                _currentRd = new ResourceDictionary() { Source = new Uri(Url, UriKind.RelativeOrAbsolute) };
                md.Add(_currentRd);
            }
            else
            {
                // BeginInit/EndInit makes the dictionary reload from the new Source as one update.
                _currentRd.BeginInit();
                _currentRd.Source = new Uri(Url, UriKind.RelativeOrAbsolute);
                _currentRd.EndInit();
            }
        }
        public String GetRDString(String key)
        {
            if (_currentRd != null && _currentRd.Contains(key))
            {
                return _currentRd[key].ToString();
            }

            // Falls back to the key itself when no language has been loaded or the key is missing,
            // so callers never get null.
            return key;
        }
    }
}
