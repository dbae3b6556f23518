/*
 * Shows a one-line readout of the latest sensor packet: the gap in milliseconds since the previous
 * packet, the packet id and the payload. Device changes are followed for the object's whole
 * lifetime. Packets are handled only between the Loaded and Unloaded commands, which subscribe and
 * unsubscribe the handler. A device change drops the reference packet and blanks the readout.
 */
using QuateRix.BluetoothLE.Verasense;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Extensions;
using QuateRix.Common.Models;
using QuateRix.Common.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using System.Globalization;

namespace QuateRix.BluetoothLE.DiagnosisApp.ViewModels.DiagnosisViewModels
{
    public class ReceivedDataDisplayViewModel : BindableBase
    {
        /// <summary>
        /// Guards the reference packet, so computing a gap and replacing the reference happen as
        /// one step if packets arrive on more than one thread.
        /// </summary>
        private readonly object locker = new object();
        private string receivedDataDisplay;
        public string ReceivedDataDisplay
        {
            get
            {
                return receivedDataDisplay;
            }
            private set
            {
                SetProperty(ref receivedDataDisplay, value);
            }
        }

        private readonly IEventAggregator eventAggregator;
        private readonly IRepositoryService repositoryService;
        private readonly ILoggerFacade logger;

        public ReceivedDataDisplayViewModel(IEventAggregator eventAggregator, IRepositoryService repositoryService, ILoggerFacade logger)
        {
            this.eventAggregator = eventAggregator;
            this.repositoryService = repositoryService;
            this.logger = logger;
            Initialize();
        }

        private void Initialize()
        {
            eventAggregator.GetEvent<AppConnectedVerasenseDeviceChanged>().Subscribe(AppConnectedVerasenseDeviceChangedHandler);
        }

        private DelegateCommand loadedCommand;
        public DelegateCommand LoadedCommand
        {
            get
            {
                return loadedCommand ?? (loadedCommand = new DelegateCommand(ExecuteLoaded));
            }
        }
        private void ExecuteLoaded()
        {
            eventAggregator.GetEvent<SensorDataReceived>().Subscribe(SensorDataReceivedHandler);
        }

        private DelegateCommand unloadedCommand;
        public DelegateCommand UnloadedCommand
        {
            get
            {
                return unloadedCommand ?? (unloadedCommand = new DelegateCommand(ExecuteUnloaded));
            }
        }
        private void ExecuteUnloaded()
        {
            eventAggregator.GetEvent<SensorDataReceived>().Unsubscribe(SensorDataReceivedHandler);
        }

        private void AppConnectedVerasenseDeviceChangedHandler(VerasenseDevice obj)
        {
            // Without a reference, the next packet only becomes the baseline, and the display
            // stays blank until the packet after it.
            prevReceivedSensorData = null;
            ReceivedDataDisplay = null;
        }

        private SensorData prevReceivedSensorData;
        private void SensorDataReceivedHandler(SensorDataReceivedEventArgs args)
        {
            string intervalTime = string.Empty;
            lock (locker)
            {
                if (prevReceivedSensorData == null)
                {
                    prevReceivedSensorData = args.SensorData;
                    return;
                }

                var timeSpan = (args.SensorData.Timestamp - prevReceivedSensorData.Timestamp).TotalMilliseconds;
                // A negative gap means the timestamps went backwards; it is logged at high
                // priority but still displayed.
                if (timeSpan < 0)
                {
                    logger.Log(string.Format(CultureInfo.CurrentCulture, "Interval Time is invalid. [{0}]", timeSpan), Category.Exception, Priority.High);
                }
                // Rounded to whole milliseconds; e.g. 14.6 becomes "15".
                intervalTime = timeSpan.ToString("F0");
                prevReceivedSensorData = args.SensorData;
            }
            // Formatting and publishing happen outside the lock, using the gap captured inside it;
            // the text reads like "15ms [id] payload".
            string packetData = args.SensorData.Data.ToString("X2");
            ReceivedDataDisplay = string.Format(CultureInfo.CurrentCulture, "{0}ms [{1}] {2}", intervalTime, args.SensorData.PacketId, packetData);
        }
    }
}
