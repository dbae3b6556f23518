/*
 * Tests that the received-data display view model, once loaded, turns each published sensor packet
 * into one text line: the interval since the previous packet, the packet id and the packet's bytes
 * in hex. They also test that a negative interval is still shown and is logged once in the
 * exception category. Receive builds a three-byte packet and publishes it on the event aggregator,
 * as a connected sensor's data would be.
 */
using System;
using System.Linq;
using Prism.Logging;
using QuateRix.BluetoothLE.DiagnosisApp.ViewModels.DiagnosisViewModels;
using QuateRix.BluetoothLE.Verasense;
using QuateRix.Common.Models;
using Xunit;

namespace QuateRix.BluetoothLE.DiagnosisApp.Tests
{
    public class ReceivedDataDisplayTests : AppTest
    {
        private readonly DateTimeOffset start = new DateTimeOffset(2026, 12, 10, 9, 0, 0, TimeSpan.Zero);

        private void Receive(byte packetId, DateTimeOffset time)
        {
            // The first data byte repeats the packet id, so the hex part, e.g. "02 AB 0F" for id
            // 2, shows which packet's bytes were used.
            var data = new SensorData { Timestamp = time, PacketId = packetId, Data = new byte[] { packetId, 0xAB, 0x0F } };
            Events.GetEvent<SensorDataReceived>().Publish(new SensorDataReceivedEventArgs(data));
        }

        [Fact]
        public void ShowsTheIntervalPacketIdAndBytesOfTheLastPacket()
        {
            var viewModel = Resolve<ReceivedDataDisplayViewModel>();
            // Packets are published only after LoadedCommand has run, as in the loaded view.
            viewModel.LoadedCommand.Execute();

            Receive(1, start);
            Receive(2, start.AddMilliseconds(10));

            // 10ms is the second timestamp minus the first; the id and bytes come from the last
            // packet only.
            Assert.Equal("10ms [2] 02 AB 0F", viewModel.ReceivedDataDisplay);
            Assert.Empty(Logged);
        }

        [Fact]
        public void LogsANegativeIntervalAsAnException()
        {
            var viewModel = Resolve<ReceivedDataDisplayViewModel>();
            viewModel.LoadedCommand.Execute();

            Receive(1, start);
            // A timestamp 5ms before the previous one gives -5, which is displayed unchanged and
            // also logged with the value in the message.
            Receive(2, start.AddMilliseconds(-5));

            Assert.Equal("-5ms [2] 02 AB 0F", viewModel.ReceivedDataDisplay);
            var entry = Logged.Single();
            Assert.Equal(Category.Exception, entry.Value);
            Assert.Contains("Interval Time is invalid. [-5]", entry.Key);
        }
    }
}
