/*
 * Builds a WPF user control from its XAML markup, which InitializeComponent loads in the
 * constructor; the class adds no behavior of its own.
 */
using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp.Views
{
    /// <summary>
    /// Interaction logic for ConnectedBluetoothLEDeviceView.xaml
    /// </summary>
    public partial class ConnectedBluetoothLEDeviceView : UserControl
    {
        public ConnectedBluetoothLEDeviceView()
        {
            InitializeComponent();
        }
    }
}
