/*
 * Code-behind for the problem-reporting options user control; it only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Netperf_UI.Views
{
    /// <summary>
    /// Interaction logic for ProblemReportingOptions.xaml
    /// </summary>
    public partial class ProblemReportingOptions : UserControl
    {
        public ProblemReportingOptions()
        {
            InitializeComponent();
        }
    }
}
