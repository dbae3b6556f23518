/*
 * Holds a mutable device list; BluetoothLEService clears it when a scan starts, then adds and
 * removes entries as the watcher reports them.
 */
using System.Collections.Generic;
using QuateRix.BluetoothLE.Models;

namespace QuateRix.BluetoothLE.Services
{
    public class BluetoothLEDeviceRepository : IBluetoothLEDeviceRepository
    {
        public IList<BluetoothLEDeviceDisplay> Devices { get; } = new List<BluetoothLEDeviceDisplay>();
    }
}
