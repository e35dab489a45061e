using System.Windows;

namespace Netperf_UI.Views
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            // Loads the XAML; named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
