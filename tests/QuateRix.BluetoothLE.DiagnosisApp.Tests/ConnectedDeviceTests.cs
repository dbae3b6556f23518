/*
 * Each test starts with SensorA connected: the constructor answers the scan popup by connecting
 * SensorA and confirming, then runs ScanCommand. It records every
 * AppConnectedVerasenseDeviceChanged payload and counts SensorDataReceived events; the test radio
 * sends nothing by itself, so the count moves only with the tests' Notify calls.
 */
using System.Collections.Generic;
using QuateRix.BluetoothLE.DiagnosisApp.Notifications;
using QuateRix.BluetoothLE.DiagnosisApp.ViewModels;
using QuateRix.BluetoothLE.Verasense;
using QuateRix.BluetoothLE.Verasense.Models;
using Xunit;

namespace QuateRix.BluetoothLE.DiagnosisApp.Tests
{
    public class ConnectedDeviceTests : AppTest
    {
        private readonly ConnectedBluetoothLEDeviceViewModel viewModel;
        private readonly List<VerasenseDevice> appDevices = new List<VerasenseDevice>();
        private int packets;

        public ConnectedDeviceTests()
        {
            viewModel = Resolve<ConnectedBluetoothLEDeviceViewModel>();
            Events.GetEvent<AppConnectedVerasenseDeviceChanged>().Subscribe(appDevices.Add);
            Events.GetEvent<SensorDataReceived>().Subscribe(args => packets++);

            // The scan dialog, as the popup would show it: it connects SensorA and confirms.
            viewModel.BluetoothLEDeviceScanViewRequest.Raised += (s, e) =>
            {
                var notification = (BluetoothLEDeviceScanNotification)e.Context;
                notification.ConnectedDevice = Connect(SensorA);
                notification.Confirmed = true;
                // The callback hands the confirmed notification back to the view model.
                e.Callback();
            };
            viewModel.ScanCommand.Execute();
        }

        [Fact]
        public void DisconnectClosesTheLinkAndTellsEveryTab()
        {
            Assert.Equal("Connected", viewModel.ConnectionStatus);
            Assert.Equal(SensorA.Address, appDevices[0].Address);

            viewModel.DisconnectCommand.Execute();
            Assert.Equal("Disconnected", viewModel.ConnectionStatus);
            Assert.Null(viewModel.Device);
            Assert.Null(appDevices[1]);
            Assert.False(viewModel.DisconnectCommand.CanExecute());

            // For 1.5 s no reconnect may follow a disconnect the user asked for.
            Assert.False(Pump(() => SensorA.IsConnected, 1500));
            SensorA.Notify(new byte[25], System.DateTimeOffset.Now);
            Assert.Equal(0, packets);
        }

        [Fact]
        public void ALinkTheDeviceDropsIsReconnected()
        {
            // Removing the device drops its link; the status is read at once, so it must change
            // synchronously.
            Radio.Remove(SensorA);
            Assert.Equal("Disconnected", viewModel.ConnectionStatus);
            Assert.False(Pump(() => SensorA.IsConnected, 1500));

            Radio.Add(SensorA);
            // Reconnection is asynchronous and done only after a retry finds SensorA back in
            // range, so Pump waits for it.
            Assert.True(Pump(() => viewModel.ConnectionStatus == "Connected"));
            Assert.True(viewModel.DisconnectCommand.CanExecute());
            SensorA.Notify(new byte[25], System.DateTimeOffset.Now);
            // The handlers from the first connect still deliver after the reconnect.
            Assert.Equal(1, packets);
        }
    }
}
