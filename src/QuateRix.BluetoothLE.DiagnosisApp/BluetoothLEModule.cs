/*
 * Adds RssiChartView to the RssiChartRegion when Prism initializes the module, through the region
 * view registry passed to the constructor, so the view appears once that region exists.
 */
using Prism.Modularity;
using Prism.Regions;
using QuateRix.BluetoothLE.DiagnosisApp.Views.DiagnosisViews;

namespace QuateRix.BluetoothLE.DiagnosisApp
{
    public class BluetoothLEModule : IModule
    {
        private readonly IRegionViewRegistry regionViewRegistry;

        public BluetoothLEModule(IRegionViewRegistry regionViewRegistry)
        {
            this.regionViewRegistry = regionViewRegistry;
        }

        public void Initialize()
        {
            regionViewRegistry.RegisterViewWithRegion(RegionNames.RssiChartRegion, typeof(RssiChartView));
        }
    }
}
