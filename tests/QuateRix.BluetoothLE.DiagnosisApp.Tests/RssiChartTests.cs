/*
 * Checks that the RSSI chart view model turns advertisements into samples keyed by device address,
 * one sample per 200ms window. Each sample holds the average strength and the count of the
 * readings in its window. Choosing one device's sample list sets RssiAverage over that list.
 */
using System;
using System.Linq;
using QuateRix.BluetoothLE.DiagnosisApp.ViewModels.DiagnosisViewModels;
using Xunit;

namespace QuateRix.BluetoothLE.DiagnosisApp.Tests
{
    public class RssiChartTests : AppTest
    {
        [Fact]
        public void AdvertisementsBecomeASamplePerDeviceEach200msAndTheChosenDeviceIsAveraged()
        {
            var viewModel = Resolve<RssiChartViewModel>();
            viewModel.LoadedCommand.Execute();
            var time = DateTimeOffset.Now;

            Radio.Advertise(SensorA, -50, time);
            Radio.Advertise(SensorA, -60, time.AddMilliseconds(100));
            // The band's reading falls inside the sensor's time window but goes under its own
            // address, so the two devices' readings never mix.
            Radio.Advertise(Band, -70, time.AddMilliseconds(50));
            Assert.True(Pump(() => viewModel.RssiSamplesDictionary.Count() == 2));
            var sensorSamples = viewModel.RssiSamplesDictionary["C8:2B:96:10:4A:01"];
            var bandSamples = viewModel.RssiSamplesDictionary["5C:F3:70:8E:21:B7"];
            // -50 at 0ms and -60 at 100ms share the first window: (-50 + -60) / 2 = -55 from 2
            // readings.
            Assert.Equal(-55, sensorSamples.Single().RawSignalStrengthInDBmAverage);
            Assert.Equal(2, sensorSamples.Single().RssiSampleCount);
            Assert.Equal(-70, bandSamples.Single().RawSignalStrengthInDBmAverage);

            // 300ms lies past the first 200ms window, so a second sample with Index 2 holds only
            // this reading, and the band still has one sample.
            Radio.Advertise(SensorA, -40, time.AddMilliseconds(300));
            Assert.True(Pump(() => sensorSamples.Count == 2));
            Assert.Equal(-40, sensorSamples[1].RawSignalStrengthInDBmAverage);
            Assert.Equal(2, sensorSamples[1].Index);
            Assert.Single(bandSamples);

            viewModel.SelectedRssiSamples = viewModel.RssiSamplesDictionary.Single(samples => samples.Key == "C8:2B:96:10:4A:01");
            // -47.5 is the mean of the sample averages -55 and -40, not the mean of the three raw
            // readings, which would be -50.
            Assert.Equal(-47.5, viewModel.RssiAverage);
        }
    }
}
