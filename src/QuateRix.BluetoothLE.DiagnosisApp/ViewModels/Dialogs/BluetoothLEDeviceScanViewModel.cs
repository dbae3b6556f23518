/*
 * Runs a dialog that scans for Bluetooth LE devices, lists them, and connects to the one the user
 * picks, handing the result back to whoever raised the interaction request. On load it subscribes
 * to the service's watcher, enumeration, advertisement, added and removed events through the event
 * aggregator and starts a scan. On unload it stops the scan, drops those subscriptions and empties
 * the list. Added and removed events keep DeviceList in step on the UI thread, while
 * advertisements only refresh the signal strength of devices already listed. Connecting pairs the
 * selected device afresh, connects through the device controller, writes the outcome into the
 * notification and closes the dialog through FinishInteraction.
 */
using QuateRix.BluetoothLE.Controllers;
using QuateRix.BluetoothLE.DiagnosisApp.Notifications;
using QuateRix.BluetoothLE.Models;
using QuateRix.BluetoothLE.Services;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Extensions;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Logging;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QuateRix.BluetoothLE.DiagnosisApp.ViewModels.Dialogs
{
    public class BluetoothLEDeviceScanViewModel : BindableBase, IInteractionRequestAware
    {
        /// <summary>
        /// True while a connect attempt runs; both ConnectCommand and ReScanCommand read it in
        /// their CanExecute checks.
        /// </summary>
        private bool isConnecting;
        private string connectResultMessage;
        private BluetoothLEDeviceDisplay selectedDevice;
        private BluetoothLEDeviceScanNotification bluetoothLEDeviceScanNotification;

        private readonly IBluetoothLEService bluetoothLEService;
        private readonly IDeviceController<VerasenseDevice> deviceController;
        private readonly SynchronizationContext context;
        private readonly IEventAggregator eventAggregator;
        private readonly ILoggerFacade logger;

        /// <summary>
        /// Status text for the adapter, set to "Not Supported" by ExecuteLoaded and to "Scanning",
        /// "Completed", "EnumerationCompleted" or "Monitoring" by the event handlers.
        /// </summary>
        private string bluetoothAdapterStatus = "Ready";
        public string BluetoothAdapterStatus
        {
            get
            {
                return bluetoothAdapterStatus;
            }
            private set
            {
                SetProperty(ref bluetoothAdapterStatus, value);
            }
        }
        public bool IsConnecting
        {
            get
            {
                return isConnecting;
            }
            private set
            {
                // SetProperty returns true only on a real change, so both commands are re-queried
                // only when a connect attempt starts or ends.
                if (SetProperty(ref isConnecting, value))
                {
                    ConnectCommand.RaiseCanExecuteChanged();
                    ReScanCommand.RaiseCanExecuteChanged();
                }
            }
        }
        public string ConnectResultMessage
        {
            get
            {
                return connectResultMessage;
            }
            private set
            {
                SetProperty(ref connectResultMessage, value);
            }
        }

        // This will be bound to the ListView on the XAML page.
        private readonly ObservableCollection<BluetoothLEDeviceDisplay> deviceList = new ObservableCollection<BluetoothLEDeviceDisplay>();
        /// <summary>
        /// Filled by the added handler and pruned by the removed handler, and emptied on unload and
        /// on rescan.
        /// </summary>
        public ObservableCollection<BluetoothLEDeviceDisplay> DeviceList
        {
            get
            {
                return deviceList;
            }
        }

        private readonly ConcurrentDictionary<KeyValuePair<ulong, string>, BluetoothLEAdvertisementDisplay> advertisementDeviceList = new ConcurrentDictionary<KeyValuePair<ulong, string>, BluetoothLEAdvertisementDisplay>();
        public ConcurrentDictionary<KeyValuePair<ulong, string>, BluetoothLEAdvertisementDisplay> AdvertisementDeviceList
        {
            get
            {
                return advertisementDeviceList;
            }
        }

        public BluetoothLEDeviceDisplay SelectedDevice
        {
            get
            {
                return selectedDevice;
            }
            set
            {
                // CanExecuteConnect needs a non-null selection, so ConnectCommand must be
                // re-queried whenever the selection changes.
                if (SetProperty(ref selectedDevice, value))
                {
                    ConnectCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The callback function of IInteractionRequestAware interface.
        /// </summary>
        public Action FinishInteraction { get; set; }

        /// <summary>
        /// The Notification property of IInteractionRequestAware interface.
        /// This notification object is from your InteractionRequest's Raise method.
        /// </summary>
        public INotification Notification
        {
            get
            {
                return bluetoothLEDeviceScanNotification;
            }
            set
            {
                // A value of any other type is ignored and the previous notification is kept.
                // ExecuteConnect writes its result into the stored object, so it must be set
                // before a connect.
                if (value is BluetoothLEDeviceScanNotification)
                {
                    bluetoothLEDeviceScanNotification = value as BluetoothLEDeviceScanNotification;
                    RaisePropertyChanged(nameof(Notification));
                }
            }
        }

        /// <summary>
        /// The context is where FinishInteraction is invoked once a background connect succeeds.
        /// </summary>
        public BluetoothLEDeviceScanViewModel(IBluetoothLEService bluetoothLEService, IDeviceController<VerasenseDevice> deviceController, SynchronizationContext context, IEventAggregator eventAggregator, ILoggerFacade logger)
        {
            this.bluetoothLEService = bluetoothLEService;
            this.deviceController = deviceController;
            this.context = context;
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            Initialize();
        }

        private void Initialize()
        {
        }

        private DelegateCommand loadedCommand;
        public DelegateCommand LoadedCommand
        {
            get
            {
                // Each command is created once and then reused, so bindings and
                // RaiseCanExecuteChanged calls all act on the same instance.
                return loadedCommand ?? (loadedCommand = new DelegateCommand(ExecuteLoaded));
            }
        }
        private void ExecuteLoaded()
        {
            // The first three handlers run on whatever thread publishes the event. Added and
            // removed are marshalled to the UI thread because they change the collection bound to
            // the view.
            eventAggregator.GetEvent<BluetoothLEDeviceWatcherStatusChanged>().Subscribe(BluetoothLEDeviceWatcherStatusChangedHandler);
            eventAggregator.GetEvent<BluetoothLEDeviceEnumerationCompleted>().Subscribe(BluetoothLEDeviceEnumerationCompletedHandler);
            eventAggregator.GetEvent<BluetoothLEAdvertisementReceived>().Subscribe(BluetoothLEAdvertisementReceivedHandler);
            eventAggregator.GetEvent<BluetoothLEDeviceAdded>().Subscribe(BluetoothLEDeviceAddedHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<BluetoothLEDeviceRemoved>().Subscribe(BluetoothLEDeviceRemovedHandler, ThreadOption.UIThread);

            // A false result from Scan leaves the status at "Not Supported"; the handlers update
            // it if watcher or enumeration events arrive later.
            if (!bluetoothLEService.Scan())
            {
                BluetoothAdapterStatus = "Not Supported";
            }
        }

        private DelegateCommand unloadedCommand;
        public DelegateCommand UnloadedCommand
        {
            get
            {
                return unloadedCommand ?? (unloadedCommand = new DelegateCommand(ExecuteUnloaded));
            }
        }
        private async void ExecuteUnloaded()
        {
            // Clear result message
            ConnectResultMessage = null;
            // The scan is stopped and awaited before the handlers are removed and the list is
            // cleared. Because the method is async void, the unload command returns to the view
            // before these later steps run.
            await bluetoothLEService.StopScanAsync();

            eventAggregator.GetEvent<BluetoothLEDeviceWatcherStatusChanged>().Unsubscribe(BluetoothLEDeviceWatcherStatusChangedHandler);
            eventAggregator.GetEvent<BluetoothLEDeviceEnumerationCompleted>().Unsubscribe(BluetoothLEDeviceEnumerationCompletedHandler);
            eventAggregator.GetEvent<BluetoothLEAdvertisementReceived>().Unsubscribe(BluetoothLEAdvertisementReceivedHandler);
            eventAggregator.GetEvent<BluetoothLEDeviceAdded>().Unsubscribe(BluetoothLEDeviceAddedHandler);
            eventAggregator.GetEvent<BluetoothLEDeviceRemoved>().Unsubscribe(BluetoothLEDeviceRemovedHandler);

            DeviceList.Clear();
        }

        private DelegateCommand connectCommand;
        public DelegateCommand ConnectCommand
        {
            get
            {
                return connectCommand ?? (connectCommand = new DelegateCommand(ExecuteConnect, CanExecuteConnect));
            }
        }
        private void ExecuteConnect()
        {
            // Setting this first disables Connect and ReScan for the whole attempt, so a second
            // attempt can't start while one is running.
            IsConnecting = true;

            // Clear result message
            ConnectResultMessage = null;

            // Pairing and connecting run on a pool thread. Every exception is caught inside, so
            // the unobserved task never ends faulted.
            Task.Run(async () =>
            {
                try
                {
                    // A device that is already paired is unpaired first, so each attempt starts
                    // from a fresh pairing.
                    if (SelectedDevice.IsPaired)
                    {
                        await SelectedDevice.UnpairAsync();
                    }
                    bool isPaired = await SelectedDevice.PairAsync();
                    if (isPaired == false)
                    {
                        throw new Exception(string.Format("Pair fail. Device={0}", SelectedDevice));
                    }

                    // The second argument, 20 * 1000 = 20000, is the controller's timeout value.
                    var connectResult = await deviceController.ConnectAsync(SelectedDevice, 20 * 1000);
                    if (connectResult.IsConnected == false)
                    {
                        // The controller's Error becomes the inner exception, but only the outer
                        // message reaches the log and the UI below.
                        throw new Exception(string.Format("Connect fail. Device={0}", SelectedDevice), connectResult.Error);
                    }

                    // The result is written into the notification before the dialog closes, so the
                    // caller can read Confirmed and ConnectedDevice when the interaction
                    // completes.
                    bluetoothLEDeviceScanNotification.Confirmed = true;
                    bluetoothLEDeviceScanNotification.ConnectedDevice = connectResult.ConnectedDevice;
                    // Send blocks the worker until FinishInteraction has run on the captured
                    // context.
                    context.Send(o =>
                    {
                        FinishInteraction();
                    }, null);
                }
                catch (Exception ex)
                {
                    // Any failure in unpair, pair or connect lands here. The dialog stays open
                    // with the message shown, and the user can retry.
                    logger.Log(ex.Message, Category.Exception, Priority.Medium);
                    ConnectResultMessage = ex.Message;
                }
                finally
                {
                    // This runs on success or failure and re-enables both commands.
                    IsConnecting = false;
                }
            });
        }
        private bool CanExecuteConnect()
        {
            return SelectedDevice != null && !IsConnecting;
        }

        private DelegateCommand reScanCommand;
        public DelegateCommand ReScanCommand
        {
            get
            {
                return reScanCommand ?? (reScanCommand = new DelegateCommand(ExecuteReScan, CanExecuteReScan));
            }
        }
        /// <summary>
        /// Clears the list before restarting the scan so that devices found by the new scan start
        /// from an empty list. Unlike ExecuteLoaded, the result of Scan does not change
        /// BluetoothAdapterStatus here.
        /// </summary>
        private async void ExecuteReScan()
        {
            // Clear result message
            ConnectResultMessage = null;
            DeviceList.Clear();
            await bluetoothLEService.StopScanAsync();
            bluetoothLEService.Scan();
        }
        private bool CanExecuteReScan()
        {
            return !IsConnecting;
        }

        private DelegateCommand exitCommand;
        public DelegateCommand ExitCommand
        {
            get
            {
                return exitCommand ?? (exitCommand = new DelegateCommand(ExecuteExit));
            }
        }
        private void ExecuteExit()
        {
            // Closes the dialog without touching the notification, so Confirmed and
            // ConnectedDevice are left as this class found them.
            FinishInteraction();
        }

        // Update the scenario UI based on events
        private void BluetoothLEDeviceWatcherStatusChangedHandler(bool isWatcherActive)
        {
            if (isWatcherActive)
            {
                BluetoothAdapterStatus = "Scanning";
            }
            else
            {
                BluetoothAdapterStatus = "Completed";
            }
        }

        /// <summary>
        /// The status shows "EnumerationCompleted", and 1000 ms later it moves to "Monitoring".
        /// Being async void, the handler hands control back to the publisher at the await.
        /// </summary>
        private async void BluetoothLEDeviceEnumerationCompletedHandler(IEnumerable<BluetoothLEDeviceDisplay> devices)
        {
            BluetoothAdapterStatus = "EnumerationCompleted";

            // Wait a little while to give Notify or Indicate subscriptions time to
            // become active before enabling other parts of the UI.
            await Task.Delay(1000);
            BluetoothAdapterStatus = "Monitoring";
        }

        private void BluetoothLEAdvertisementReceivedHandler(BluetoothLEAdvertisementDisplay advertisement)
        {
            try
            {
                // The advertisement is matched to a listed device by address. Advertisements from
                // devices not yet in the list change nothing, and only LastRssi is updated.
                var deviceItem = DeviceList.FirstOrDefault(D => D.Address == advertisement.BluetoothAddress);
                if (deviceItem != null)
                {
                    deviceItem.LastRssi = advertisement.Rssi;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here rather than passed back to the publisher.
                logger.Log(ex.Message, Category.Exception, Priority.Medium);
            }
        }

        private void BluetoothLEDeviceAddedHandler(BluetoothLEDeviceDisplay device)
        {
            try
            {
                // The collection allows duplicates, so a device published twice appears twice.
                DeviceList.Add(device);
            }
            catch (Exception ex)
            {
                logger.Log(ex.Message, Category.Exception, Priority.Medium);
            }
        }

        private void BluetoothLEDeviceRemovedHandler(BluetoothLEDeviceDisplay device)
        {
            try
            {
                // Remove matches by the item's equality and returns false without throwing when
                // the device isn't listed.
                DeviceList.Remove(device);
            }
            catch (Exception ex)
            {
                logger.Log(ex.Message, Category.Exception, Priority.Medium);
            }
        }
    }
}
