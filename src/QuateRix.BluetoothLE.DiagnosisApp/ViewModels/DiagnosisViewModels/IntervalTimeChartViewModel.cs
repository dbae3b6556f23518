/*
 * Measures how regularly sensor packets arrive and plots that as a chart. Each received packet is
 * compared with the previous one, and the gap in milliseconds is queued. A dispatcher timer runs
 * only after a non-null device is announced; once the queue holds a full window, it charts the
 * queue's mean and keeps an overall mean of the charted points. Clearing resets the reference
 * packet, the queue, the chart and the mean, and a device change clears everything before
 * restarting the timer. The save command exports the charted values as CSV.
 */
using LiveCharts;
using QuateRix.BluetoothLE.Verasense;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Extensions;
using QuateRix.Common.Models;
using QuateRix.Common.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Threading;

namespace QuateRix.BluetoothLE.DiagnosisApp.ViewModels.DiagnosisViewModels
{
    public class IntervalTimeChartViewModel : BindableBase
    {
        private const int IntervalTimeCountInSample = 200;  // 200 x 10 = 2000ms = 2sec,
        /// <summary>
        /// Caps the chart points; at the default 100 ms tick, 1800 points span 180 seconds before
        /// the oldest is dropped.
        /// </summary>
        private const int MaxSampleCount = 1800;

        /// <summary>
        /// The wait time of ChartUpdateTimer_Tick
        /// </summary>
        private int chartUpdateInterval = 100;
        /// <summary>
        /// The wait time of ChartUpdateTimer_Tick
        /// </summary>
        public int ChartUpdateInterval
        {
            get
            {
                return chartUpdateInterval;
            }
            set
            {
                // SetProperty returns true only when the value actually changes, so the timer is
                // retuned only on a real change.
                if (SetProperty(ref chartUpdateInterval, value))
                {
                    chartUpdateTimer.Interval = TimeSpan.FromMilliseconds(ChartUpdateInterval);
                }
            }
        }

        private bool showIntervalTimeChart = true;
        public bool ShowIntervalTimeChart
        {
            get
            {
                return showIntervalTimeChart;
            }
            set
            {
                SetProperty(ref showIntervalTimeChart, value);
            }
        }

        /// <summary>
        /// Holds one averaged interval per timer tick that found a full window, with at most
        /// MaxSampleCount entries.
        /// </summary>
        private readonly ChartValues<double> intervalTimeChartValues = new ChartValues<double>();
        public ChartValues<double> IntervalTimeChartValues
        {
            get
            {
                return intervalTimeChartValues;
            }
        }

        /// <summary>
        /// Mean of every point currently in the chart, so an average of window averages; reset to 0
        /// on clear.
        /// </summary>
        private double intervalTimeSampleAverage;
        public double IntervalTimeSampleAverage
        {
            get
            {
                return intervalTimeSampleAverage;
            }
            private set
            {
                SetProperty(ref intervalTimeSampleAverage, value);
            }
        }

        private readonly IRepositoryService repositoryService;
        private readonly IEventAggregator eventAggregator;
        private readonly ILoggerFacade logger;

        /// <summary>
        /// Raw gaps between consecutive packets in milliseconds, filled by
        /// SensorDataReceivedHandler and read by each timer tick.
        /// </summary>
        private LimitedConcurrentQueue<double> intervalTimes = new LimitedConcurrentQueue<double>(IntervalTimeCountInSample);
        /// <summary>
        /// Ticks on the dispatcher of the thread that creates the view model, at DataBind priority.
        /// </summary>
        private DispatcherTimer chartUpdateTimer = new DispatcherTimer(DispatcherPriority.DataBind);

        public IntervalTimeChartViewModel(IRepositoryService repositoryService, IEventAggregator eventAggregator, ILoggerFacade logger)
        {
            this.repositoryService = repositoryService;
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            Initialize();
        }

        private void Initialize()
        {
            // The timer is configured but not started here; it starts only when a non-null device
            // is announced.
            chartUpdateTimer.Interval = TimeSpan.FromMilliseconds(ChartUpdateInterval);
            chartUpdateTimer.Tick += ChartUpdateTimer_Tick;

            eventAggregator.GetEvent<AppConnectedVerasenseDeviceChanged>().Subscribe(AppConnectedVerasenseDeviceChangedHandler);
            eventAggregator.GetEvent<SensorDataReceived>().Subscribe(SensorDataReceivedHandler);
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

        }

        private DelegateCommand chartClearCommand;
        public DelegateCommand ChartClearCommand
        {
            get
            {
                return chartClearCommand ?? (chartClearCommand = new DelegateCommand(ExecuteChartClear));
            }
        }
        private void ExecuteChartClear()
        {
            // Dropping the reference packet means the next packet after a clear only becomes the
            // new reference, so no gap spanning the clear is recorded.
            prevReceivedSensorData = null;
            intervalTimes.Clear();

            IntervalTimeChartValues.Clear();
            IntervalTimeSampleAverage = 0;
        }

        private DelegateCommand chartSaveCommand;
        public DelegateCommand ChartSaveCommand
        {
            get
            {
                return chartSaveCommand ?? (chartSaveCommand = new DelegateCommand(ExecuteChartSave));
            }
        }
        private async void ExecuteChartSave()
        {
            // Snapshot taken before the dialog opens, so ticks during the modal dialog don't
            // change what gets written.
            double[] currentIntervalTimes = IntervalTimeChartValues.ToArray();
            var sfd = new Microsoft.Win32.SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = "CSV file|*.csv",
                FileName = string.Format("BLEIntervalTimes_{0}.csv", DateTime.Now.ToString("yyyyMMddHHmmss"))
            };
            if (sfd.ShowDialog() == true)
            {
                using (var sw = new System.IO.StreamWriter(sfd.FileName))
                {
                    await sw.WriteLineAsync("Index,RSSI(dB),Interval Time(ms)");
                    // Each row writes the index and the charted average in the current culture's
                    // number format, leaving the RSSI column empty; e.g. point 3 holding 15
                    // becomes "3,,15".
                    for (int i = 0; i < currentIntervalTimes.Length; i++)
                    {
                        await sw.WriteLineAsync(string.Format("{0},,{1}", i, currentIntervalTimes[i]));
                        await sw.FlushAsync();
                    }
                }
            }
        }

        private void ChartUpdateTimer_Tick(object sender, EventArgs e)
        {
            // Charts nothing until the queue reports as many entries as its Size, so the first
            // point appears only after a full window of intervals.
            if (intervalTimes.Count == intervalTimes.Size)
            {
                double average = intervalTimes.Average();
                IntervalTimeChartValues.Add(average);

                if (IntervalTimeChartValues.Count > MaxSampleCount)
                {
                    IntervalTimeChartValues.RemoveAt(0);
                }

                IntervalTimeSampleAverage = IntervalTimeChartValues.Average();
            }
        }

        private void AppConnectedVerasenseDeviceChangedHandler(VerasenseDevice device)
        {
            // Stopping first means a null device leaves the timer stopped and the chart frozen
            // with its last data.
            chartUpdateTimer.Stop();

            connectedDevice = device;
            if (device != null)
            {
                // A newly connected device starts with an empty chart and queue before the timer
                // resumes.
                ExecuteChartClear();
                chartUpdateTimer.Start();
            }
        }

        private VerasenseDevice connectedDevice;
        private SensorData prevReceivedSensorData;
        private void SensorDataReceivedHandler(SensorDataReceivedEventArgs args)
        {
            // The first packet after start or clear has no predecessor, so it only becomes the
            // reference timestamp.
            if (prevReceivedSensorData == null)
            {
                prevReceivedSensorData = args.SensorData;
                return;
            }

            // Gap between consecutive packet timestamps; e.g. timestamps 12 ms apart queue 12.0.
            var intervalTime = (args.SensorData.Timestamp - prevReceivedSensorData.Timestamp).TotalMilliseconds;
            prevReceivedSensorData = args.SensorData;

            intervalTimes.Enqueue(intervalTime);
        }
    }
}
