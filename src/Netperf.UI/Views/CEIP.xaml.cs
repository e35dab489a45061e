using System.Windows.Controls;

namespace Netperf_UI.Views
{
    /// <summary>
    /// Interaction logic for CEIP.xaml
    /// </summary>
    public partial class CEIP : UserControl
    {
        /// <summary>
        /// This only loads the XAML. The settings live in CEIPVM.
        /// </summary>
        public CEIP()
        {
            InitializeComponent();
        }
    }
}
