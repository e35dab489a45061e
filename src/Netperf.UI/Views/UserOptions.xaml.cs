using System.Windows;

namespace Netperf_UI.Views
{
    /// <summary>
    /// Interaction logic for UserOptions.xaml
    /// </summary>
    public partial class UserOptions : Window
    {
        public UserOptions()
        {
            // Loads the XAML; named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
