// Stand-in for the host UI library's AsyncObservableCollection (TS.UI.Presentations): an
// ObservableCollection that worker threads may fill; change notifications go to the
// synchronization context it was built on, when there is one.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace TS.UI.Presentations
{
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_context == null || SynchronizationContext.Current == _context)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                _context.Send(_ => base.OnCollectionChanged(e), null);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_context == null || SynchronizationContext.Current == _context)
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                _context.Send(_ => base.OnPropertyChanged(e), null);
            }
        }
    }
}
