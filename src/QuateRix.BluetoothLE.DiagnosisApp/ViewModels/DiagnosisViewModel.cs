/*
 * Describes the Diagnosis tab, the startup tab at index 2. On construction it registers the
 * interval-time chart view and the received-data view with their named Prism regions, so each view
 * is created once its region exists.
 */
using QuateRix.Common.UI.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using QuateRix.BluetoothLE.DiagnosisApp.Views.DiagnosisViews;

namespace QuateRix.BluetoothLE.DiagnosisApp.ViewModels
{
    public class DiagnosisViewModel : BindableBase, ITabItemViewModel
    {
        public string Title
        {
            get { return "Diagnosis"; }
        }

        public bool IsStartupTab
        {
            get { return true; }
        }

        public int TabItemIndex
        {
            get { return 2; }
        }


        private IRegionViewRegistry regionViewRegistry;

        public DiagnosisViewModel(IRegionViewRegistry regionViewRegistry)
        {
            this.regionViewRegistry = regionViewRegistry;

            this.Initialize();
        }

        private void Initialize()
        {

            // Registration only maps view types to regions; Prism instantiates the views later.
            this.regionViewRegistry.RegisterViewWithRegion(RegionNames.IntervalTimeChartRegion, typeof(IntervalTimeChartView));
            this.regionViewRegistry.RegisterViewWithRegion(RegionNames.ReceivedDataDisplayRegion, typeof(ReceivedDataDisplayView));
        }
    }
}
