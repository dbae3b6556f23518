/*
 * Checks how sensor notifications are published as SensorDataReceived events once a sensor is
 * connected. A 25-byte packet becomes a MeasurementData holding its id and twelve little-endian
 * shorts, while a 3-byte packet is passed on as plain SensorData. Connecting the same sensor twice
 * must still publish each notification and each lost link only once. A connect to a sensor that is
 * out of range must fail with a TimeoutException.
 */
using System;
using System.Collections.Generic;
using QuateRix.BluetoothLE.Verasense;
using QuateRix.Common.Models;
using Xunit;

namespace QuateRix.BluetoothLE.DiagnosisApp.Tests
{
    public class VerasenseDeviceControllerTests : AppTest
    {
        [Fact]
        public void DecodesMeasurementPacketsAndPassesOtherLengthsOn()
        {
            var received = new List<SensorData>();
            Events.GetEvent<SensorDataReceived>().Subscribe(args => received.Add(args.SensorData));
            Connect(SensorA);
            var time = new DateTimeOffset(2026, 12, 10, 9, 0, 0, TimeSpan.Zero);
            var packet = new byte[25];
            packet[0] = 7;
            for (var i = 0; i < 12; i++)
            {
                // Even indexes get 300 * i and odd ones get -1 - i, e.g. i = 2 gives 600 and i = 3
                // gives -4, so both the sign and the field order show in the decoded values.
                var value = (short)(i % 2 == 0 ? 300 * i : -1 - i);
                // The low byte comes first and the high byte second, after the id byte at index 0.
                packet[1 + 2 * i] = (byte)value;
                packet[2 + 2 * i] = (byte)(value >> 8);
            }

            SensorA.Notify(packet, time);
            SensorA.Notify(new byte[] { 9, 1, 2 }, time.AddMilliseconds(10));

            var measurement = Assert.IsType<MeasurementData>(received[0]);
            Assert.Equal(time, measurement.Timestamp);
            Assert.Equal(7, measurement.PacketId);
            // Assert.Same checks that the received packet array itself is kept as Data, not a
            // copy.
            Assert.Same(packet, measurement.Data);
            // Fields follow packet order: gyro X to Z, accel X to Z, then Sensor1 to Sensor6.
            Assert.Equal(new short[] { 0, -2, 600, -4, 1200, -6, 1800, -8, 2400, -10, 3000, -12 }, new[]
            {
                measurement.GyroX, measurement.GyroY, measurement.GyroZ, measurement.AccelX, measurement.AccelY, measurement.AccelZ,
                measurement.Sensor1, measurement.Sensor2, measurement.Sensor3, measurement.Sensor4, measurement.Sensor5, measurement.Sensor6
            });
            Assert.IsNotType<MeasurementData>(received[1]);
            Assert.Equal(9, received[1].PacketId);
            Assert.Equal(new byte[] { 9, 1, 2 }, received[1].Data);
        }

        [Fact]
        public void ConnectingTheSameSensorAgainPublishesEachNotificationOnce()
        {
            int packets = 0, linksLost = 0;
            Events.GetEvent<SensorDataReceived>().Subscribe(args => packets++);
            Events.GetEvent<DeviceConnectionStatusChanged>().Subscribe(args => linksLost += args.IsConnected ? 0 : 1);
            Connect(SensorA);  // e.g. a connect that finished after its scan dialog was closed
            Connect(SensorA);

            SensorA.Notify(new byte[25], DateTimeOffset.Now);
            SensorA.DropLink();
            // One packet and one lost link after two connects show that the second connect did not
            // subscribe a second time.
            Assert.Equal(1, packets);
            Assert.Equal(1, linksLost);
        }

        [Fact]
        public void ConnectFailsAfterTheTimeoutWhenTheDeviceIsOutOfRange()
        {
            Radio.Remove(SensorB);
            // 300 is passed to Connect as the wait; the result reports no connection and no
            // device, with a TimeoutException as the error, and the sensor itself stays
            // disconnected.
            var result = Connect(SensorB, 300);

            Assert.False(result.IsConnected);
            Assert.IsType<TimeoutException>(result.Error);
            Assert.Null(result.ConnectedDevice);
            Assert.False(SensorB.IsConnected);
        }
    }
}
