/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp.Views.DiagnosisViews
{
    /// <summary>
    /// Interaction logic for RssiChartView.xaml
    /// </summary>
    public partial class RssiChartView : UserControl
    {
        public RssiChartView()
        {
            InitializeComponent();
        }
    }
}
