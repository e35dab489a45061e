// Stands in for Caliburn.Micro's BindableCollection<T> (Caliburn.Micro 1.x): an observable
// collection with range operations. Only the members Netperf.UI calls beyond ObservableCollection.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// An <see cref="ObservableCollection{T}" /> whose range operations raise one Reset change.
    /// </summary>
    public class BindableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds the items, then raises one Reset collection change.
        /// </summary>
        public virtual void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items.ToList())
                Items.Add(item);
            RaiseReset();
        }

        /// <summary>
        /// Removes the items, then raises one Reset collection change.
        /// </summary>
        public virtual void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items.ToList())
                Items.Remove(item);
            RaiseReset();
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
