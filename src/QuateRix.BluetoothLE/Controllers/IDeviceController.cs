/*
 * Declares connecting, disconnecting and reconnecting for one device type T; connecting accepts
 * any found BluetoothLEDeviceDisplay with a timeout and yields a ConnectResult of T.
 */
using System.Threading;
using System.Threading.Tasks;
using QuateRix.BluetoothLE.Models;

namespace QuateRix.BluetoothLE.Controllers
{
    public interface IDeviceController<T> where T : BluetoothLEDeviceDisplay
    {
        Task<ConnectResult<T>> ConnectAsync(BluetoothLEDeviceDisplay device, int timeout);

        Task DisconnectAsync(T device);

        Task ReConnectAsync(T device, CancellationToken cancellationToken);
    }
}
