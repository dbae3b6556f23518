using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp.Views
{
    /// <summary>
    /// Interaction logic for ControlView.xaml
    /// </summary>
    public partial class ControlView : UserControl
    {
        public ControlView()
        {
            InitializeComponent();
        }
    }
}
