// Stand-in for the host UI library's navigation event arguments (TS.UI.Navigations).
using System;

namespace TS.UI.Navigations
{
    public class NavigationEventArgs : EventArgs
    {
        public Uri Source { get; set; }
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
        public Uri Source { get; set; }
        public bool Cancel { get; set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Uri Source { get; set; }
        public Exception Error { get; set; }
    }
}
