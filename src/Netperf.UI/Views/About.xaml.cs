using System.Windows;

namespace Netperf_UI.Views
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            // Loads the XAML; named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
