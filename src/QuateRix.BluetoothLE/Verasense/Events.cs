/*
 * Defines two Prism events with immutable payloads: one carries a received SensorData, the other a
 * VerasenseDevice together with its new connection state. Each payload class only stores the
 * values passed to its constructor.
 */
using Prism.Events;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Models;

namespace QuateRix.BluetoothLE.Verasense
{
    public class SensorDataReceived : PubSubEvent<SensorDataReceivedEventArgs> { }

    public class SensorDataReceivedEventArgs
    {
        public SensorDataReceivedEventArgs(SensorData sensorData)
        {
            SensorData = sensorData;
        }

        public SensorData SensorData { get; }
    }

    public class DeviceConnectionStatusChanged : PubSubEvent<DeviceConnectionStatusChangedEventArgs> { }

    public class DeviceConnectionStatusChangedEventArgs
    {
        public DeviceConnectionStatusChangedEventArgs(bool isConnected, VerasenseDevice device)
        {
            IsConnected = isConnected;
            Device = device;
        }

        public bool IsConnected { get; }

        public VerasenseDevice Device { get; }
    }
}
