using System.Threading.Tasks;

namespace QuateRix.BluetoothLE.Services
{
    public interface IBluetoothLEService
    {
        /// <summary>Starts scanning; false when there is no Bluetooth LE radio.</summary>
        bool Scan();

        Task StopScanAsync();
    }
}
