/*
 * A WPF user control whose whole content is declared in XAML and loaded by InitializeComponent
 * when the control is constructed.
 */
using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for BluetoothLEDeviceScanView.xaml
    /// </summary>
    public partial class BluetoothLEDeviceScanView : UserControl
    {
        public BluetoothLEDeviceScanView()
        {
            InitializeComponent();
        }
    }
}
