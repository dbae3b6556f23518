/*
 * Groups the region names as string constants, each equal to its own identifier, so every name is
 * written once instead of retyped as a literal.
 */
namespace QuateRix.BluetoothLE.DiagnosisApp
{
  public static class RegionNames
  {
    public const string ConnectedBluetoothLEDeviceRegion = "ConnectedBluetoothLEDeviceRegion";
    public const string TabRegion = "TabRegion";
    public const string RssiChartRegion = "RssiChartRegion";
    public const string IntervalTimeChartRegion = "IntervalTimeChartRegion";
    public const string ReceivedDataDisplayRegion = "ReceivedDataDisplayRegion";
    public const string ControllerRegion = "ControllerRegion";
  }
}
