// Stands in for Caliburn.Micro's Screen, IScreen and IViewAware (Caliburn.Micro 1.x): a view model
// with a display name, an activation life cycle and the views attached to it. Only the members
// Netperf.UI calls or overrides, and what the Conductor and WindowManager stand-ins use.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// A view model that knows the views shown for it.
    /// </summary>
    public interface IViewAware
    {
        /// <summary>
        /// Records the view shown for this view model in the given context.
        /// </summary>
        void AttachView(object view, object context = null);

        /// <summary>
        /// The view shown for this view model in the given context, or null.
        /// </summary>
        object GetView(object context = null);
    }

    /// <summary>
    /// A view model with an activation life cycle.
    /// </summary>
    public interface IScreen
    {
        void Activate();

        void Deactivate(bool close);
    }

    /// <summary>
    /// Closes an item it conducts (Screen.TryClose of a conducted item).
    /// </summary>
    internal interface IConductor
    {
        void CloseItem(object item);
    }

    /// <summary>
    /// The base of Caliburn's view models.
    /// </summary>
    public class Screen : PropertyChangedBase, IScreen, IViewAware
    {
        private static readonly object DefaultContext = new object();
        private readonly Dictionary<object, object> _views = new Dictionary<object, object>();
        private string _displayName;

        public Screen()
        {
            _displayName = GetType().FullName;
        }

        /// <summary>
        /// The name shown for the screen (a window's title).
        /// </summary>
        public virtual string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                NotifyOfPropertyChange("DisplayName");
            }
        }

        public bool IsActive { get; private set; }

        /// <summary>
        /// The conductor of this screen, set when it activates it.
        /// </summary>
        public object Parent { get; set; }

        public void Activate()
        {
            if (IsActive)
                return;

            IsActive = true;
            OnActivate();
        }

        public void Deactivate(bool close)
        {
            if (!IsActive)
                return;

            IsActive = false;
            OnDeactivate(close);
        }

        /// <summary>
        /// Closes the screen: its conductor closes it, or else the windows showing it are closed
        /// (which deactivates it).
        /// </summary>
        public virtual void TryClose()
        {
            var conductor = Parent as IConductor;
            if (conductor != null)
            {
                conductor.CloseItem(this);
                return;
            }

            foreach (var window in _views.Values.OfType<Window>().ToList())
                window.Close();
        }

        public void AttachView(object view, object context = null)
        {
            _views[context ?? DefaultContext] = view;

            var element = view as FrameworkElement;
            if (element == null)
                return;

            if (element.IsLoaded)
            {
                OnViewLoaded(view);
                return;
            }

            RoutedEventHandler onLoaded = null;
            onLoaded = (sender, e) =>
            {
                element.Loaded -= onLoaded;
                OnViewLoaded(view);
            };
            element.Loaded += onLoaded;
        }

        public object GetView(object context = null)
        {
            object view;
            _views.TryGetValue(context ?? DefaultContext, out view);
            return view;
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        /// <summary>
        /// Called once an attached view has loaded.
        /// </summary>
        protected virtual void OnViewLoaded(object view)
        {
        }
    }
}
