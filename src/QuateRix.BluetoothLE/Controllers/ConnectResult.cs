/*
 * Holds a connect attempt's outcome: a success flag, an Exception and the device of type T.
 */
using System;

namespace QuateRix.BluetoothLE.Controllers
{
    public class ConnectResult<T>
    {
        public bool IsConnected { get; set; }

        public Exception Error { get; set; }

        public T ConnectedDevice { get; set; }
    }
}
