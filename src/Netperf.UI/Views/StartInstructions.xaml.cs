using System.Windows.Controls;

namespace Netperf_UI.Views
{
    /// <summary>
    /// Interaction logic for StartInstructions.xaml
    /// </summary>
    public partial class StartInstructions : UserControl
    {
        public StartInstructions()
        {
            // This only loads the XAML. There is no logic behind this view.
            InitializeComponent();
        }
    }
}
