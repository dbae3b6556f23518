/*
 * Code-behind that only loads this control's XAML through InitializeComponent; any display logic
 * lives in the markup and its bindings.
 */
using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp.Views.DiagnosisViews
{
    /// <summary>
    /// Interaction logic for ReceivedDataDisplayView.xaml
    /// </summary>
    public partial class ReceivedDataDisplayView : UserControl
    {
        public ReceivedDataDisplayView()
        {
            InitializeComponent();
        }
    }
}
