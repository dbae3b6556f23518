/*
 * Tracks the one Verasense device the app is connected to and exposes its state and the disconnect
 * and scan commands to the view. Scanning first starts a disconnect, then raises a scan dialog
 * request whose confirmed result becomes the new Device. Each Device change is published on the
 * event aggregator through AppConnectedVerasenseDeviceChanged. Connection-status events from the
 * aggregator refresh the bindings and start a reconnect after a drop or cancel it once the link is
 * back.
 */
using System;
using System.Threading;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using QuateRix.BluetoothLE.Controllers;
using QuateRix.BluetoothLE.Models;
using QuateRix.BluetoothLE.DiagnosisApp.Notifications;
using QuateRix.BluetoothLE.Verasense;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Services;

namespace QuateRix.BluetoothLE.DiagnosisApp.ViewModels
{
	public class ConnectedBluetoothLEDeviceViewModel : BindableBase
    {
		private IDeviceController<VerasenseDevice> deviceController;
        private IEventAggregator eventAggregator;
        private IRepositoryService repositoryService;
        private VerasenseDevice device;

		#region Bindable Properties

        public VerasenseDevice Device
        {
            get { return device; }
            private set
            {
                // SetProperty returns true only when the value actually changes, so dependent
                // notifications and the publish are skipped for repeated assignments; a null
                // assignment is published too.
                if(SetProperty<VerasenseDevice>(ref device, value, "Device"))
                {
                    RaisePropertyChanged("ConnectionStatus");
                    DisconnectCommand.RaiseCanExecuteChanged();
                    eventAggregator.GetEvent<AppConnectedVerasenseDeviceChanged>().Publish(Device);
                }
            }
        }

        public string ConnectionStatus
        {
            // A null Device reports "Disconnected", the same as a known but unconnected device.
            get { return Device?.IsConnected == true ? "Connected" : "Disconnected"; }
        }

        public InteractionRequest<BluetoothLEDeviceScanNotification> BluetoothLEDeviceScanViewRequest { get; private set; }

        #endregion

		public ConnectedBluetoothLEDeviceViewModel(IDeviceController<VerasenseDevice> deviceController, IEventAggregator eventAggregator, IRepositoryService repositoryService)
        {
			this.deviceController = deviceController;
            this.eventAggregator = eventAggregator;
            this.repositoryService = repositoryService;

            Initialize();
        }

        private void Initialize()
        {
            this.BluetoothLEDeviceScanViewRequest = new InteractionRequest<BluetoothLEDeviceScanNotification>();
            // The subscription is made in the constructor path, so status events are handled from
            // creation on even before a Device is set.
            eventAggregator.GetEvent<DeviceConnectionStatusChanged>().Subscribe(DeviceConnectionStatusChangedHandler);
        }

        #region Disconnect

        private DelegateCommand disconnectCommand;
		/// <summary>
		/// Gets the DisconnectCommand.
		/// </summary>
		public DelegateCommand DisconnectCommand
		{
			get { return disconnectCommand ?? (disconnectCommand = new DelegateCommand(ExecuteDisconnect, CanExecuteDisconnect)); }
		}

        /// <summary>
        /// Async void, so callers cannot await it; Device is cleared only after DisconnectAsync
        /// completes, which then publishes null.
        /// </summary>
        private async void ExecuteDisconnect()
        {
            await deviceController.DisconnectAsync(Device);
            Device = null;
        }

        private bool CanExecuteDisconnect()
        {
            return Device?.IsConnected == true;
        }

        #endregion

        #region Scan

        private DelegateCommand scanCommand;
		/// <summary>
		/// Gets the ScanCommand.
		/// </summary>
		public DelegateCommand ScanCommand
		{
			get { return scanCommand ?? (scanCommand = new DelegateCommand(ExecuteScan)); }
		}

        private void ExecuteScan()
        {
            // Not awaited: the scan request below is raised while the disconnect may still be
            // running.
            this.ExecuteDisconnect();
            this.BluetoothLEDeviceScanViewRequest.Raise(new BluetoothLEDeviceScanNotification(), returned => 
            { 
                // Device is replaced only when the dialog is confirmed and returns a device;
                // otherwise it stays as the disconnect leaves it.
                if(returned?.Confirmed == true)
                {
                    if(returned?.ConnectedDevice != null)
                        Device = returned.ConnectedDevice;
                }
            } );
        }

        #endregion

        /// <summary>
        /// Non-null while a reconnect started by the handler is pending; it doubles as the flag
        /// that stops a second reconnect from starting.
        /// </summary>
        private CancellationTokenSource reconnectCancellationTokenSource;
        private void DeviceConnectionStatusChangedHandler(DeviceConnectionStatusChangedEventArgs args)
        {
            // Device is raised without being reassigned so bindings re-read the same object's
            // changed state.
            RaisePropertyChanged("Device");
            RaisePropertyChanged("ConnectionStatus");
            DisconnectCommand.RaiseCanExecuteChanged();

            if(args.IsConnected)
            {
                // A successful connection ends any pending reconnect; the source is nulled so the
                // next drop can start a fresh one.
                reconnectCancellationTokenSource?.Cancel();
                reconnectCancellationTokenSource?.Dispose();
                reconnectCancellationTokenSource = null;
            }
            else if(reconnectCancellationTokenSource == null)
            {
                reconnectCancellationTokenSource = new CancellationTokenSource();
                // Not awaited, so the handler returns at once while reconnecting continues until
                // cancelled.
                deviceController.ReConnectAsync(args.Device, reconnectCancellationTokenSource.Token);
            }
        }
    }
}
