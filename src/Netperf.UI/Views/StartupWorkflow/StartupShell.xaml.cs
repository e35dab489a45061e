using System.Windows;
using System.Windows.Controls;

namespace Netperf_UI.Views.StartupWorkflow
{
    /// <summary>
    /// Interaction logic for StartupShell.xaml
    /// </summary>
    public partial class StartupShell : Window
    {
        public StartupShell()
        {
            // Loads the XAML; named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
