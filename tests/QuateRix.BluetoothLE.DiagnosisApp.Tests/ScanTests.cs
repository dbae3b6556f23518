/*
 * Drives the device scan dialog's view model through loading, rescanning, unloading and
 * connecting. The constructor gives it a notification, sets a FinishInteraction callback that sets
 * finished, and records every BluetoothAdapterStatus change in statuses, so tests can check the
 * order of states. Tests wait for the expected devices and the "Monitoring" status before acting.
 * A successful connect is checked through the notification's Confirmed and ConnectedDevice. A
 * failed connect is checked through ConnectResultMessage, with the dialog left open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuateRix.BluetoothLE.DiagnosisApp.Notifications;
using QuateRix.BluetoothLE.DiagnosisApp.ViewModels.Dialogs;
using Xunit;

namespace QuateRix.BluetoothLE.DiagnosisApp.Tests
{
    public class ScanTests : AppTest
    {
        /// <summary>
        /// xunit builds a new instance for each test, so every test gets a fresh view model,
        /// notification and status list.
        /// </summary>
        private readonly BluetoothLEDeviceScanViewModel viewModel;
        private readonly BluetoothLEDeviceScanNotification notification = new BluetoothLEDeviceScanNotification();
        private readonly List<string> statuses = new List<string>();
        private bool finished;

        public ScanTests()
        {
            viewModel = Resolve<BluetoothLEDeviceScanViewModel>();
            viewModel.Notification = notification;
            viewModel.FinishInteraction = () => finished = true;
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(viewModel.BluetoothAdapterStatus)) statuses.Add(viewModel.BluetoothAdapterStatus);
            };
        }

        // Each scan ends in "Monitoring" a second after its enumeration: the tests wait for it, as xunit waits for that async handler.
        private void Select(ulong address)
        {
            // Single throws if the address is missing or listed twice, so a test fails here
            // instead of connecting to the wrong device.
            viewModel.SelectedDevice = viewModel.DeviceList.Single(d => d.Address == address);
        }

        [Fact]
        public void ListsTheDevicesInRangeWithTheirRssiAndRescans()
        {
            viewModel.LoadedCommand.Execute();
            // Three devices are in range at the start; waiting for "Monitoring" as well makes sure
            // the scan has moved past enumeration.
            Assert.True(Pump(() => viewModel.DeviceList.Count == 3 && viewModel.BluetoothAdapterStatus == "Monitoring"));
            // statuses shows the exact order of states, so a skipped or repeated state fails this
            // check.
            Assert.Equal(new[] { "Scanning", "EnumerationCompleted", "Monitoring" }, statuses);
            Assert.Equal(new[] { "Verasense", "Verasense", "Heart Rate Band" }, viewModel.DeviceList.Select(d => d.Name));

            Radio.Advertise(Band, -61, DateTimeOffset.Now);
            // There is no Pump here: the listed device's LastRssi is expected to be updated as
            // soon as Advertise returns.
            Assert.Equal(-61, viewModel.DeviceList.Single(d => d.Address == Band.Address).LastRssi.RawSignalStrengthInDBm);

            Radio.Remove(SensorB);
            Assert.True(Pump(() => viewModel.DeviceList.Count == 2));
            viewModel.ReScanCommand.Execute();
            // ReScanCommand empties the list at once; the new scan then lists the two remaining
            // devices.
            Assert.Empty(viewModel.DeviceList);
            Assert.True(Pump(() => viewModel.DeviceList.Count == 2 && viewModel.BluetoothAdapterStatus == "Monitoring"));
            // LastRssi starts out null after the rescan, so readings from the earlier scan are not
            // carried over.
            Assert.Null(viewModel.DeviceList.Single(d => d.Address == Band.Address).LastRssi);

            viewModel.UnloadedCommand.Execute();
            // Unloading sets "Completed" and empties the list without any wait.
            Assert.Equal("Completed", viewModel.BluetoothAdapterStatus);
            Assert.Empty(viewModel.DeviceList);
        }

        [Fact]
        public void WithoutARadioTheStatusIsNotSupported()
        {
            Radio.IsPresent = false;
            viewModel.LoadedCommand.Execute();
            Assert.Equal("Not Supported", viewModel.BluetoothAdapterStatus);
            // Pump gets 200 here, and it must return false: no device may be listed while the
            // adapter is absent.
            Assert.False(Pump(() => viewModel.DeviceList.Count > 0, 200));
        }

        [Fact]
        public async Task ConnectingAVerasenseSensorRepairsConnectsAndFinishesTheInteraction()
        {
            // The sensor is paired before the scan, and IsPaired is still true after the connect.
            await SensorA.PairAsync();
            viewModel.LoadedCommand.Execute();
            Assert.True(Pump(() => viewModel.DeviceList.Count == 3 && viewModel.BluetoothAdapterStatus == "Monitoring"));
            Select(SensorA.Address);

            viewModel.ConnectCommand.Execute();
            // finished is set only through FinishInteraction; Confirmed and ConnectedDevice carry
            // the result back to whoever opened the dialog.
            Assert.True(Pump(() => finished));
            Assert.True(notification.Confirmed);
            Assert.Equal(SensorA.Address, notification.ConnectedDevice.Address);
            Assert.True(notification.ConnectedDevice.IsConnected);
            Assert.True(SensorA.IsPaired);
            // IsConnecting is waited for separately, because finished may become true before it is
            // cleared; a success leaves no message.
            Assert.True(Pump(() => !viewModel.IsConnecting));
            Assert.Null(viewModel.ConnectResultMessage);
        }

        [Fact]
        public void ConnectingADeviceThatIsNotAVerasenseShowsWhyAndStaysOpen()
        {
            viewModel.LoadedCommand.Execute();
            Assert.True(Pump(() => viewModel.DeviceList.Count == 3 && viewModel.BluetoothAdapterStatus == "Monitoring"));
            Select(Band.Address);

            viewModel.ConnectCommand.Execute();
            Assert.True(Pump(() => viewModel.ConnectResultMessage != null && !viewModel.IsConnecting));
            // The message holds the device name and its address in parentheses.
            Assert.Equal("Connect fail. Device=Heart Rate Band (5C:F3:70:8E:21:B7)", viewModel.ConnectResultMessage);
            Assert.False(finished);
            Assert.False(notification.Confirmed);
            Assert.False(Band.IsConnected);
            // After a failed connect the band stays disconnected and the command can run again.
            Assert.True(viewModel.ConnectCommand.CanExecute());
        }
    }
}
