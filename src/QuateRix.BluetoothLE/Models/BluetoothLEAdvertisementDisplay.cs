/*
 * Pairs the address an advertisement came from with its signal reading; MacAddress formats that
 * address as colon-separated hex again on every read.
 */
namespace QuateRix.BluetoothLE.Models
{
    public class BluetoothLEAdvertisementDisplay
    {
        public BluetoothLEAdvertisementDisplay(ulong bluetoothAddress, Rssi rssi)
        {
            BluetoothAddress = bluetoothAddress;
            Rssi = rssi;
        }

        public ulong BluetoothAddress { get; }

        public string MacAddress => Utilities.BluetoothAddressToMacAddress(BluetoothAddress);

        public Rssi Rssi { get; }
    }
}
