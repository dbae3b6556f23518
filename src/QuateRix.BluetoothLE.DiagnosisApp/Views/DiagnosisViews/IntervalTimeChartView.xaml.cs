/*
 * A user control with no code of its own; all of its content comes from markup that the
 * constructor loads.
 */
using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp.Views.DiagnosisViews
{
    /// <summary>
    /// Interaction logic for IntervalTimeChartView.xaml
    /// </summary>
    public partial class IntervalTimeChartView : UserControl
    {
        public IntervalTimeChartView()
        {
            InitializeComponent();
        }
    }
}
