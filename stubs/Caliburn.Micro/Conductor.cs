// Stands in for Caliburn.Micro's Conductor<T> and Conductor<T>.Collection.OneActive
// (Caliburn.Micro 1.x): a screen that activates, deactivates and closes the screens it shows.
// Only the members Netperf.UI calls or overrides.
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows one item at a time; activating another closes the previous one.
    /// </summary>
    public class Conductor<T> : Screen, IConductor
        where T : class
    {
        private T _activeItem;

        /// <summary>
        /// The item shown.
        /// </summary>
        public T ActiveItem
        {
            get { return _activeItem; }
        }

        public virtual void ActivateItem(T item)
        {
            if (item != null && item.Equals(_activeItem))
            {
                if (IsActive)
                    TryActivate(item);
                return;
            }

            ChangeActiveItem(item, true);
        }

        /// <summary>
        /// Deactivates the active item (closing it when asked); it is no longer shown.
        /// </summary>
        public virtual void DeactivateItem(T item, bool close)
        {
            if (item == null || !item.Equals(_activeItem))
                return;

            ChangeActiveItem(null, close);
        }

        void IConductor.CloseItem(object item)
        {
            DeactivateItem(item as T, true);
        }

        protected void ChangeActiveItem(T newItem, bool closePrevious)
        {
            TryDeactivate(_activeItem, closePrevious);

            newItem = EnsureItem(newItem);
            if (IsActive)
                TryActivate(newItem);

            _activeItem = newItem;
            NotifyOfPropertyChange("ActiveItem");
        }

        /// <summary>
        /// Makes this conductor the item's parent.
        /// </summary>
        protected virtual T EnsureItem(T newItem)
        {
            var screen = newItem as Screen;
            if (screen != null)
                screen.Parent = this;
            return newItem;
        }

        protected override void OnActivate()
        {
            TryActivate(_activeItem);
        }

        protected override void OnDeactivate(bool close)
        {
            TryDeactivate(_activeItem, close);
        }

        protected static void TryActivate(object item)
        {
            var screen = item as IScreen;
            if (screen != null)
                screen.Activate();
        }

        protected static void TryDeactivate(object item, bool close)
        {
            var screen = item as IScreen;
            if (screen != null)
                screen.Deactivate(close);
        }

        public static class Collection
        {
            /// <summary>
            /// Holds several items, one of them active; activating another only deactivates the
            /// previous one, closing an item removes it.
            /// </summary>
            public class OneActive : Conductor<T>
            {
                private readonly BindableCollection<T> _items = new BindableCollection<T>();

                public BindableCollection<T> Items
                {
                    get { return _items; }
                }

                public override void ActivateItem(T item)
                {
                    if (item != null && item.Equals(ActiveItem))
                    {
                        base.ActivateItem(item);
                        return;
                    }

                    ChangeActiveItem(item, false);
                }

                public override void DeactivateItem(T item, bool close)
                {
                    if (item == null)
                        return;

                    if (!close)
                    {
                        TryDeactivate(item, false);
                        return;
                    }

                    if (item.Equals(ActiveItem))
                        ChangeActiveItem(_items.FirstOrDefault(i => !i.Equals(item)), true);
                    else
                        TryDeactivate(item, true);

                    _items.Remove(item);
                }

                protected override T EnsureItem(T newItem)
                {
                    if (newItem != null && !_items.Contains(newItem))
                        _items.Add(newItem);
                    return base.EnsureItem(newItem);
                }

                protected override void OnDeactivate(bool close)
                {
                    if (!close)
                    {
                        base.OnDeactivate(false);
                        return;
                    }

                    foreach (var item in _items.ToList())
                        TryDeactivate(item, true);
                    _items.Clear();
                }
            }
        }
    }
}
