/*
 * Prism pub/sub event type whose payload is a VerasenseDevice, published and subscribed through
 * the event aggregator.
 */
using QuateRix.BluetoothLE.Verasense.Models;
using Prism.Events;

namespace QuateRix.BluetoothLE.DiagnosisApp
{
    public class AppConnectedVerasenseDeviceChanged : PubSubEvent<VerasenseDevice> { }
}
