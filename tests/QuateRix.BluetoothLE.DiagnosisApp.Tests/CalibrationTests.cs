/*
 * Tests the calibration commands of ControlViewModel, feeding it SensorDataReceived events
 * straight through the event aggregator rather than through the radio. Recording keeps only the
 * MeasurementData received between start and stop and writes their fields, not their Data bytes,
 * as CSV rows to a file in the current directory.
 */
using System;
using System.IO;
using QuateRix.BluetoothLE.DiagnosisApp.ViewModels;
using QuateRix.BluetoothLE.Verasense;
using QuateRix.Common.Models;
using Xunit;

namespace QuateRix.BluetoothLE.DiagnosisApp.Tests
{
    public class CalibrationTests : AppTest
    {
        private readonly DateTimeOffset start = new DateTimeOffset(2026, 12, 10, 9, 0, 0, TimeSpan.Zero);

        private void Receive(SensorData data)
        {
            Events.GetEvent<SensorDataReceived>().Publish(new SensorDataReceivedEventArgs(data));
        }

        /// <summary>
        /// Timestamp is start plus 10 ms per packet id; only GyroX varies, and the fixed 2 to 11
        /// and -12 show column order and sign in the file. Data stays 25 zero bytes, so the CSV
        /// values must come from the fields.
        /// </summary>
        private MeasurementData Measurement(byte packetId, short value)
        {
            return new MeasurementData
            {
                Timestamp = start.AddMilliseconds(10 * packetId), PacketId = packetId, Data = new byte[25],
                GyroX = value, GyroY = 2, GyroZ = 3, AccelX = 4, AccelY = 5, AccelZ = 6,
                Sensor1 = 7, Sensor2 = 8, Sensor3 = 9, Sensor4 = 10, Sensor5 = 11, Sensor6 = -12
            };
        }

        [Fact]
        public void StopSavesTheMeasurementsReceivedSinceStartToCsv()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            var workingDirectory = Environment.CurrentDirectory;
            // The file is written to the current directory, so the test points that at an empty
            // temporary folder and restores it in finally.
            Environment.CurrentDirectory = folder.FullName;
            try
            {
                var viewModel = Resolve<ControlViewModel>();
                // The view model learns of the device only through this event.
                Events.GetEvent<AppConnectedVerasenseDeviceChanged>().Publish(Connect(SensorA));

                Receive(Measurement(1, 100));
                viewModel.StartCalibrationCommand.Execute();
                Receive(Measurement(2, 200));
                // Not a MeasurementData, so it gives no row: the file holds only packets 2 and 4,
                // for instance packet 2 at start plus 20 ms with GyroX 200.
                Receive(new SensorData { Timestamp = start, PacketId = 3, Data = new byte[] { 3 } });
                Receive(Measurement(4, -400));
                viewModel.StopCalibrationCommand.Execute();
                Receive(Measurement(5, 500));

                // No Pump: the file must exist as soon as Stop returns.
                var file = Assert.Single(folder.GetFiles("calibration_*.csv"));
                Assert.Matches(@"^calibration_\d{8}_\d{6}\.csv$", file.Name);
                Assert.Equal(new[]
                {
                    "Timestamp,PacketId,GyroX,GyroY,GyroZ,AccelX,AccelY,AccelZ,Sensor1,Sensor2,Sensor3,Sensor4,Sensor5,Sensor6",
                    "2026-12-10T09:00:00.0200000+00:00,2,200,2,3,4,5,6,7,8,9,10,11,-12",
                    "2026-12-10T09:00:00.0400000+00:00,4,-400,2,3,4,5,6,7,8,9,10,11,-12"
                }, File.ReadAllLines(file.FullName));
            }
            finally
            {
                Environment.CurrentDirectory = workingDirectory;
                folder.Delete(true);
            }
        }

        [Fact]
        public void StartAndStopNeedAConnectedDeviceAndTakeTurns()
        {
            var viewModel = Resolve<ControlViewModel>();
            Assert.False(viewModel.StartCalibrationCommand.CanExecute());
            Assert.False(viewModel.StopCalibrationCommand.CanExecute());

            Events.GetEvent<AppConnectedVerasenseDeviceChanged>().Publish(Connect(SensorA));
            Assert.True(viewModel.StartCalibrationCommand.CanExecute());
            Assert.False(viewModel.StopCalibrationCommand.CanExecute());

            viewModel.StartCalibrationCommand.Execute();
            Assert.True(viewModel.IsCalibrating);
            Assert.False(viewModel.StartCalibrationCommand.CanExecute());
            Assert.True(viewModel.StopCalibrationCommand.CanExecute());

            // Losing the device disables Stop even while calibrating.
            Events.GetEvent<AppConnectedVerasenseDeviceChanged>().Publish(null);
            Assert.False(viewModel.StopCalibrationCommand.CanExecute());
        }
    }
}
