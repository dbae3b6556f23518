using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp.Views
{
    /// <summary>
    /// Interaction logic for CdcView.xaml
    /// </summary>
    public partial class CdcView : UserControl
    {
        public CdcView()
        {
            InitializeComponent();
        }
    }
}
