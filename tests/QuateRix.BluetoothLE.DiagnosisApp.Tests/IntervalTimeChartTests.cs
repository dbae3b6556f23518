/*
 * Tests that IntervalTimeChartViewModel charts, on each update tick, the mean of the last 200
 * intervals between packet timestamps, and nothing before there are 200. Packets are published
 * straight on the event aggregator with exact timestamps.
 */
using System;
using System.Linq;
using QuateRix.BluetoothLE.DiagnosisApp.ViewModels.DiagnosisViewModels;
using QuateRix.BluetoothLE.Verasense;
using QuateRix.Common.Models;
using Xunit;

namespace QuateRix.BluetoothLE.DiagnosisApp.Tests
{
    public class IntervalTimeChartTests : AppTest
    {
        /// <summary>
        /// Carried across Receive calls, so intervals continue from the previous batch.
        /// </summary>
        private DateTimeOffset time = new DateTimeOffset(2026, 12, 10, 9, 0, 0, TimeSpan.Zero);

        private void Receive(int count, int intervalMilliseconds)
        {
            for (var i = 0; i < count; i++)
            {
                time = time.AddMilliseconds(intervalMilliseconds);
                var data = new SensorData { Timestamp = time, PacketId = (byte)i, Data = new byte[] { (byte)i } };
                Events.GetEvent<SensorDataReceived>().Publish(new SensorDataReceivedEventArgs(data));
            }
        }

        [Fact]
        public void ChartsTheAverageOfTheLast200IntervalsOnEachTickOnceThereAre200()
        {
            var viewModel = Resolve<IntervalTimeChartViewModel>();
            // A small update interval lets ticks come during the short Pump calls.
            viewModel.ChartUpdateInterval = 10;
            Events.GetEvent<AppConnectedVerasenseDeviceChanged>().Publish(Connect(SensorA));

            Receive(200, 10);  // 199 intervals
            Pump(() => false, 100);
            Assert.Empty(viewModel.IntervalTimeChartValues);

            Receive(1, 10);
            Assert.True(Pump(() => viewModel.IntervalTimeChartValues.Count > 0));
            // 201 packets give 200 intervals of 10 ms, mean 10.
            Assert.Equal(10, viewModel.IntervalTimeChartValues.Last());

            Receive(100, 30);  // the last 200: 100 of 10 ms and 100 of 30 ms
            Assert.True(Pump(() => viewModel.IntervalTimeChartValues.Last() != 10));
            // (100 × 10 + 100 × 30) / 200 = 20.
            Assert.Equal(20, viewModel.IntervalTimeChartValues.Last());
            Assert.Equal(viewModel.IntervalTimeChartValues.Average(), viewModel.IntervalTimeSampleAverage);

            viewModel.ChartClearCommand.Execute();
            Assert.Empty(viewModel.IntervalTimeChartValues);
            Assert.Equal(0, viewModel.IntervalTimeSampleAverage);
            // The earlier intervals would suffice for a point, yet none may appear after clearing.
            Pump(() => false, 100);
            Assert.Empty(viewModel.IntervalTimeChartValues);
        }
    }
}
