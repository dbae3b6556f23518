/*
 * Exposes a list of Bluetooth LE device display models through one getter-only property.
 */
using System.Collections.Generic;
using QuateRix.BluetoothLE.Models;

namespace QuateRix.BluetoothLE.Services
{
    public interface IBluetoothLEDeviceRepository
    {
        IList<BluetoothLEDeviceDisplay> Devices { get; }
    }
}
