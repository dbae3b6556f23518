/*
 * Runs at most one radio watcher and turns its callbacks into Prism events, keeping the injected
 * repository in step with what the radio finds. Scan creates and starts the watcher and
 * StopScanAsync stops and drops it, so whether the watcher field is null is the only record of a
 * running scan. Each device the watcher adds gets a new display object, and removals are matched
 * back to those objects by address.
 */
using System.Linq;
using System.Threading.Tasks;
using BluetoothLERadio;
using Prism.Events;
using QuateRix.BluetoothLE.Models;

namespace QuateRix.BluetoothLE.Services
{
    /// <summary>Scans with the PC's radio and publishes what it finds through the event aggregator.</summary>
    public class BluetoothLEService : IBluetoothLEService
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IBluetoothLEDeviceRepository deviceRepository;
        private RadioWatcher watcher;

        public BluetoothLEService(IEventAggregator eventAggregator, IBluetoothLEDeviceRepository deviceRepository)
        {
            this.eventAggregator = eventAggregator;
            this.deviceRepository = deviceRepository;
        }

        public bool Scan()
        {
            var radio = Radio.Default;
            if (!radio.IsPresent)
            {
                return false;
            }
            // A second Scan while one is running leaves the watcher and the device list as they
            // are and still reports success.
            if (watcher != null)
            {
                return true;
            }
            // The list is emptied before any handler is attached, so entries from an earlier scan
            // cannot mix with this one's.
            deviceRepository.Devices.Clear();
            watcher = radio.CreateWatcher();
            watcher.Added += DeviceAdded;
            watcher.Removed += DeviceRemoved;
            // Publishes a ToList copy, so subscribers get a snapshot that later Added or Removed
            // callbacks do not change.
            watcher.EnumerationCompleted += () => eventAggregator.GetEvent<BluetoothLEDeviceEnumerationCompleted>().Publish(deviceRepository.Devices.ToList());
            watcher.Advertised += (device, rawSignalStrengthInDBm, time) => eventAggregator.GetEvent<BluetoothLEAdvertisementReceived>().Publish(
                new BluetoothLEAdvertisementDisplay(device.Address, new Rssi(rawSignalStrengthInDBm, time)));
            // Subscribers hear that scanning started before Start runs, so the status is already
            // set when the first device or advertisement event arrives.
            eventAggregator.GetEvent<BluetoothLEDeviceWatcherStatusChanged>().Publish(true);
            watcher.Start();
            return true;
        }

        public Task StopScanAsync()
        {
            if (watcher != null)
            {
                watcher.Stop();
                watcher = null;
                eventAggregator.GetEvent<BluetoothLEDeviceWatcherStatusChanged>().Publish(false);
            }
            return Task.CompletedTask;
        }

        private void DeviceAdded(RadioDevice device)
        {
            var display = new BluetoothLEDeviceDisplay(device);
            deviceRepository.Devices.Add(display);
            eventAggregator.GetEvent<BluetoothLEDeviceAdded>().Publish(display);
        }

        private void DeviceRemoved(RadioDevice device)
        {
            // Removal goes by address, so the display made in DeviceAdded is found even when the
            // watcher passes a different RadioDevice object; an unknown address removes and
            // publishes nothing.
            var display = deviceRepository.Devices.FirstOrDefault(d => d.Address == device.Address);
            if (display != null)
            {
                deviceRepository.Devices.Remove(display);
                eventAggregator.GetEvent<BluetoothLEDeviceRemoved>().Publish(display);
            }
        }
    }
}
