/*
 * Defines the Prism events BluetoothLEService publishes while scanning, each carrying its payload:
 * the watcher turning on or off, the device list once enumeration ends, each advertisement, and
 * each device added or removed.
 */
using System.Collections.Generic;
using Prism.Events;
using QuateRix.BluetoothLE.Models;

namespace QuateRix.BluetoothLE
{
    public class BluetoothLEDeviceWatcherStatusChanged : PubSubEvent<bool> { }

    public class BluetoothLEDeviceEnumerationCompleted : PubSubEvent<IEnumerable<BluetoothLEDeviceDisplay>> { }

    public class BluetoothLEAdvertisementReceived : PubSubEvent<BluetoothLEAdvertisementDisplay> { }

    public class BluetoothLEDeviceAdded : PubSubEvent<BluetoothLEDeviceDisplay> { }

    public class BluetoothLEDeviceRemoved : PubSubEvent<BluetoothLEDeviceDisplay> { }
}
