// Stand-in for the host UI library's DispatcherHelper (TS.UI.Presentations): runs work on the UI
// thread that called Initialize, or inline when that is this thread or none was initialised.
using System;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace TS.UI.Presentations
{
    public static class DispatcherHelper
    {
        private static object _uiDispatcher;

        public static void Initialize()
        {
            _uiDispatcher = Dispatcher.CurrentDispatcher;
        }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (_uiDispatcher == null)
            {
                action();
                return;
            }
            BeginInvokeOnUI(action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BeginInvokeOnUI(Action action)
        {
            var dispatcher = (Dispatcher)_uiDispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
