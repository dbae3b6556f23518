/*
 * An immutable signal-strength reading in dBm with the time it was taken; BluetoothLEService
 * builds one for each advertisement.
 */
using System;

namespace QuateRix.BluetoothLE.Models
{
    public class Rssi
    {
        public Rssi(short rawSignalStrengthInDBm, DateTimeOffset timestamp)
        {
            RawSignalStrengthInDBm = rawSignalStrengthInDBm;
            Timestamp = timestamp;
        }

        public short RawSignalStrengthInDBm { get; }

        public DateTimeOffset Timestamp { get; }
    }
}
