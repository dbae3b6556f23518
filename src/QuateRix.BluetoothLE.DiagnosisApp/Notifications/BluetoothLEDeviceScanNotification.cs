/*
 * Prism interaction-request confirmation for a device scan dialog, titled at construction, with a
 * property that holds a Verasense device as ConnectedDevice.
 */
using QuateRix.BluetoothLE.Models;
using QuateRix.BluetoothLE.Verasense.Models;
using Prism.Interactivity.InteractionRequest;
using System.Collections.Concurrent;

namespace QuateRix.BluetoothLE.DiagnosisApp.Notifications
{
  public class BluetoothLEDeviceScanNotification : Confirmation
  {
    public VerasenseDevice ConnectedDevice { get; set; }

    public BluetoothLEDeviceScanNotification() { Title = "BluetoothLE Device Scan"; }
  }
}
