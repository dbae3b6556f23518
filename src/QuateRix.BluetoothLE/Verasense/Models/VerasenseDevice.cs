/*
 * A BluetoothLEDeviceDisplay subtype with no added members, giving Verasense devices a type of
 * their own.
 */
using BluetoothLERadio;
using QuateRix.BluetoothLE.Models;

namespace QuateRix.BluetoothLE.Verasense.Models
{
    public class VerasenseDevice : BluetoothLEDeviceDisplay
    {
        public VerasenseDevice(RadioDevice device) : base(device) { }
    }
}
