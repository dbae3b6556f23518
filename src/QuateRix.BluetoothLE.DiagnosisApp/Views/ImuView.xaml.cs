using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp.Views
{
    /// <summary>
    /// Interaction logic for ImuView.xaml
    /// </summary>
    public partial class ImuView : UserControl
    {
        public ImuView()
        {
            InitializeComponent();
        }
    }
}
