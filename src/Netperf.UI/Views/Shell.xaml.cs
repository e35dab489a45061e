/*
 * Shell window code-behind. Whenever its data context becomes a ShellVM, it wraps its autoUpdate
 * element in an AutoUpdateAdaptor and hands that to the view model; other context values are
 * ignored.
 */
using System.Windows;
using Netperf_UI.ViewModels;

namespace Netperf_UI.Views
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell
    {
        public Shell()
        {
            InitializeComponent();
            DataContextChanged += Shell_DataContextChanged;
        }

        private void Shell_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var shellVM = e.NewValue as ShellVM;
            if (shellVM != null)
            {
                shellVM.SetAutoUpdate(new AutoUpdateAdaptor(autoUpdate));
            }
        }
    }
}
