/*
 * Connects a device through Radio.Default, accepts it only if it lists the sensor's GATT service,
 * and wraps it in a VerasenseDevice. From then on each notification goes through Decode and is
 * published, and a lost link is published as DeviceConnectionStatusChanged with false.
 * ReConnectAsync publishes true once a retry succeeds but attaches no handlers, so after a
 * reconnect the handlers that ConnectAsync attached are the ones still publishing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BluetoothLERadio;
using Prism.Events;
using QuateRix.BluetoothLE.Controllers;
using QuateRix.BluetoothLE.Models;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Models;

namespace QuateRix.BluetoothLE.Verasense.Controllers
{
    /// <summary>
    /// Connects to a Verasense sensor and publishes its notifications as SensorDataReceived.
    /// The link state stays on the device, so any instance can disconnect or reconnect it.
    /// </summary>
    public class VerasenseDeviceController : IDeviceController<VerasenseDevice>
    {
        /// <summary>
        /// A connected device that does not list this service is disconnected again and reported
        /// with a NotSupportedException.
        /// </summary>
        private static readonly Guid SensorService = new Guid("7a3c0001-5f2e-4b8d-9c41-0e5a6b7c8d9e");
        /// <summary>
        /// Notifications of any other length are passed on undecoded as plain SensorData.
        /// </summary>
        private const int MeasurementPacketLength = 25;  // packet id, then twelve 16-bit values
        /// <summary>
        /// Each retry in ReConnectAsync waits at most this long, so a cancellation is noticed
        /// within about a second.
        /// </summary>
        private static readonly TimeSpan ReconnectAttemptTimeout = TimeSpan.FromSeconds(1);

        private readonly IEventAggregator eventAggregator;

        public VerasenseDeviceController(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        public async Task<ConnectResult<VerasenseDevice>> ConnectAsync(BluetoothLEDeviceDisplay device, int timeout)
        {
            var radioDevice = device.Device;
            radioDevice.Disconnect();  // a connect opens a new session: an earlier one ends, with its subscriptions
            // The timeout is in milliseconds; a failure comes back in the result's Error, not as a
            // thrown exception.
            if (!await Radio.Default.ConnectAsync(radioDevice, TimeSpan.FromMilliseconds(timeout)).ConfigureAwait(false))
            {
                return new ConnectResult<VerasenseDevice> { Error = new TimeoutException($"No connection within {timeout} ms.") };
            }
            if (!radioDevice.Services.Contains(SensorService))
            {
                radioDevice.Disconnect();
                return new ConnectResult<VerasenseDevice> { Error = new NotSupportedException($"{device} is not a Verasense sensor.") };
            }
            var verasenseDevice = new VerasenseDevice(radioDevice);
            radioDevice.Notified += (data, time) => eventAggregator.GetEvent<SensorDataReceived>().Publish(new SensorDataReceivedEventArgs(Decode(data, time)));
            // Only reports the loss; reconnecting is left to a caller of ReConnectAsync.
            radioDevice.LinkLost += () => eventAggregator.GetEvent<DeviceConnectionStatusChanged>().Publish(new DeviceConnectionStatusChangedEventArgs(false, verasenseDevice));
            return new ConnectResult<VerasenseDevice> { IsConnected = true, ConnectedDevice = verasenseDevice };
        }

        public Task DisconnectAsync(VerasenseDevice device)
        {
            // A null device is ignored, and the returned task is already complete.
            device?.Device.Disconnect();
            return Task.CompletedTask;
        }

        public async Task ReConnectAsync(VerasenseDevice device, CancellationToken cancellationToken)
        {
            // Retries back to back until a connect succeeds; a cancellation ends the loop quietly,
            // with no exception and no event.
            while (!cancellationToken.IsCancellationRequested)
            {
                if (await Radio.Default.ConnectAsync(device.Device, ReconnectAttemptTimeout).ConfigureAwait(false))
                {
                    eventAggregator.GetEvent<DeviceConnectionStatusChanged>().Publish(new DeviceConnectionStatusChangedEventArgs(true, device));
                    return;
                }
            }
        }

        private static SensorData Decode(byte[] data, DateTimeOffset time)
        {
            if (data.Length != MeasurementPacketLength)
            {
                // An empty packet gets PacketId 0 from FirstOrDefault.
                return new SensorData { Timestamp = time, PacketId = data.FirstOrDefault(), Data = data };
            }
            // Reads value i as a signed little-endian 16-bit number from bytes 1+2i and 2+2i:
            // bytes 0x34, 0x12 give 0x1234 = 4660, and 0xFF, 0xFF give -1. Index 11 reads bytes 23
            // and 24, the last of the 25.
            Func<int, short> value = index => (short)(data[1 + 2 * index] | data[2 + 2 * index] << 8);
            return new MeasurementData
            {
                Timestamp = time,
                PacketId = data[0],
                Data = data,
                GyroX = value(0),
                GyroY = value(1),
                GyroZ = value(2),
                AccelX = value(3),
                AccelY = value(4),
                AccelZ = value(5),
                Sensor1 = value(6),
                Sensor2 = value(7),
                Sensor3 = value(8),
                Sensor4 = value(9),
                Sensor5 = value(10),
                Sensor6 = value(11)
            };
        }
    }
}
