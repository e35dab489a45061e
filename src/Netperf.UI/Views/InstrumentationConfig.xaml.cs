/*
 * Code-behind for the instrumentation settings view: it passes key presses on IncludedAssemblies,
 * with that control, to the InstrumentationConfigVM set as DataContext.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Netperf_UI.ViewModels;

namespace Netperf_UI.Views
{
    /// <summary>
    /// Interaction logic for InstrumentationConfig.xaml
    /// </summary>
    public partial class InstrumentationConfig : UserControl
    {
        public InstrumentationConfig()
        {
            InitializeComponent();
        }

        private void IncludedAssemblies_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With no DataContext or one of another type, the cast gives null and the key is
            // ignored here.
            var viewModel = DataContext as InstrumentationConfigVM;
            if (viewModel != null)
            {
                viewModel.KeyPressed(e, IncludedAssemblies);
            }
        }
    }
}
