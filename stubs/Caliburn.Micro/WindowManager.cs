// Stands in for Caliburn.Micro's WindowManager and IWindowManager (Caliburn.Micro 1.x): shows a
// view model in a window, finding its view through ViewLocator.
// Only the members Netperf.UI calls or its WindowManagerEx uses.
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models as windows and dialogs.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Shows the view model's view as a modal dialog and returns its dialog result.
        /// </summary>
        bool? ShowDialog(object rootModel, object context = null);

        /// <summary>
        /// Shows the view model's view as a window.
        /// </summary>
        void ShowWindow(object rootModel, object context = null);
    }

    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel, object context = null)
        {
            return CreateWindow(rootModel, true, context).ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null)
        {
            CreateWindow(rootModel, false, context).Show();
        }

        /// <summary>
        /// Creates the window for a view model: its view (put into a new window when it is not
        /// one), bound to the view model, titled with its DisplayName, owned by the active
        /// window when a dialog; the view model is activated now and closed with the window.
        /// </summary>
        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context)
        {
            var view = ViewLocator.LocateForModelType(rootModel.GetType(), null, context);

            var window = view as Window;
            if (window == null)
            {
                window = new Window
                    {
                        Content = view,
                        DataContext = rootModel,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
            }

            var viewAware = rootModel as IViewAware;
            if (viewAware != null)
                viewAware.AttachView(window, context);

            if (rootModel.GetType().GetProperty("DisplayName") != null
                && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
            {
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Mode = BindingMode.OneWay });
            }

            if (isDialog)
            {
                var owner = InferOwnerOf(window);
                if (owner != null)
                    window.Owner = owner;
            }

            var screen = rootModel as IScreen;
            if (screen != null)
            {
                screen.Activate();
                window.Closed += (sender, e) => screen.Deactivate(true);
            }

            return window;
        }

        /// <summary>
        /// The window's owner: the one it has, else the application's active window (or else its
        /// main window) unless that is the window itself.
        /// </summary>
        protected virtual Window InferOwnerOf(Window window)
        {
            if (window.Owner != null)
                return window.Owner;

            var application = Application.Current;
            if (application == null)
                return null;

            var active = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
            return active == window ? null : active;
        }
    }
}
