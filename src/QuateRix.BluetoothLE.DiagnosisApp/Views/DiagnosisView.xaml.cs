/*
 * Code-behind that loads the XAML and exposes fixed tab metadata on the view: it is the startup
 * tab, at index 0.
 */
using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp.Views
{
    /// <summary>
    /// Interaction logic for DiagnosisView.xaml
    /// </summary>
    public partial class DiagnosisView : UserControl
    {
        public bool IsStartupTab => true;

        public int TabItemIndex => 0;

        public DiagnosisView()
        {
            InitializeComponent();
        }
    }
}
