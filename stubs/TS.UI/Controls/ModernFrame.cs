// Stand-in for the host UI library's ModernFrame (TS.UI.Controls): a content control that loads
// pages from their pack URIs and answers WPF's GoToPage and BrowseBack commands.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TS.UI.Navigations;

namespace TS.UI.Controls
{
    public class ModernFrame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(ModernFrame),
            new PropertyMetadata(null, (d, e) => ((ModernFrame)d).Navigate((Uri)e.NewValue, (Uri)e.OldValue)));

        private bool _navigating;

        public event EventHandler<NavigatingCancelEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public ModernFrame()
        {
            CommandBindings.Add(new CommandBinding(NavigationCommands.GoToPage, OnNavigationCommand, OnCanNavigate));
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, OnNavigationCommand, OnCanNavigate));
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private void OnCanNavigate(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter != null;
        }

        private void OnNavigationCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                Navigate(new Uri(e.Parameter.ToString(), UriKind.RelativeOrAbsolute), Source);
                e.Handled = true;
            }
        }

        private void Navigate(Uri target, Uri previous)
        {
            if (_navigating || target == null)
            {
                return;
            }
            _navigating = true;
            try
            {
                var navigating = new NavigatingCancelEventArgs { Source = target };
                Navigating?.Invoke(this, navigating);
                if (navigating.Cancel)
                {
                    SetCurrentValue(SourceProperty, previous);
                    return;
                }
                try
                {
                    Content = Application.LoadComponent(target);
                }
                catch (Exception ex)
                {
                    NavigationFailed?.Invoke(this, new NavigationFailedEventArgs { Source = target, Error = ex });
                    return;
                }
                SetCurrentValue(SourceProperty, target);
                Navigated?.Invoke(this, new NavigationEventArgs { Source = target });
            }
            finally
            {
                _navigating = false;
            }
        }
    }
}
