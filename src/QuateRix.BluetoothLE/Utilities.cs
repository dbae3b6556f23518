/*
 * Formats the six low bytes, most significant first, as uppercase hex pairs; 0xA1B2C3D4E5F6 gives
 * A1:B2:C3:D4:E5:F6, and any higher bits are dropped.
 */
using System.Linq;

namespace QuateRix.BluetoothLE
{
    public static class Utilities
    {
        /// <summary>The 48-bit Bluetooth address as "AA:BB:CC:DD:EE:FF".</summary>
        public static string BluetoothAddressToMacAddress(ulong bluetoothAddress)
        {
            return string.Join(":", Enumerable.Range(0, 6).Select(i => ((bluetoothAddress >> (8 * (5 - i))) & 0xFF).ToString("X2")));
        }
    }
}
