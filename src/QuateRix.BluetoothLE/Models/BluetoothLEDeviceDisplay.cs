/*
 * Wraps a RadioDevice for data binding; LastRssi is the only value kept here, and since Rssi is a
 * class without its own equality, it raises PropertyChanged whenever a different Rssi object is
 * set, even one with the same reading.
 */
using System.Threading.Tasks;
using BluetoothLERadio;
using Prism.Mvvm;

namespace QuateRix.BluetoothLE.Models
{
    /// <summary>A device the radio found; its pairing and link state are the device's own.</summary>
    public class BluetoothLEDeviceDisplay : BindableBase
    {
        private Rssi lastRssi;

        public BluetoothLEDeviceDisplay(RadioDevice device)
        {
            Device = device;
        }

        internal RadioDevice Device { get; }

        public string Name => Device.Name;

        public ulong Address => Device.Address;

        public bool IsPaired => Device.IsPaired;

        public bool IsConnected => Device.IsConnected;

        public Rssi LastRssi
        {
            get { return lastRssi; }
            set { SetProperty(ref lastRssi, value); }
        }

        public async Task<bool> PairAsync()
        {
            var isPaired = await Device.PairAsync();
            // IsPaired reads the device afresh, so bindings learn of the change only through this
            // notice, which is raised whatever the pairing result.
            RaisePropertyChanged(nameof(IsPaired));
            return isPaired;
        }

        public async Task UnpairAsync()
        {
            await Device.UnpairAsync();
            RaisePropertyChanged(nameof(IsPaired));
        }

        public override string ToString() => $"{Name} ({Utilities.BluetoothAddressToMacAddress(Address)})";
    }
}
