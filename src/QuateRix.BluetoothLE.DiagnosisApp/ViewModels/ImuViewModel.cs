/*
 * Feeds IMU readings from a connected sensor into six live line charts and an offset snapshot.
 * Sensor data events are marshalled onto the injected SynchronizationContext. There, each reading
 * becomes the current measurement and is appended to six per-axis value lists, each trimmed to a
 * fixed length. The time axis window then moves to the reading's timestamp. Each axis series is
 * shared between its own single-series collection and a combined gyroscope or accelerometer
 * collection, and the series mappers subtract the stored offset when values are plotted.
 */
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Unity;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Models;
using QuateRix.Common.Services;
using QuateRix.Common.UI.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Threading;
using System.Windows.Media;
using QuateRix.BluetoothLE.Verasense;
using System.Windows;
using System.Windows.Threading;

namespace QuateRix.BluetoothLE.DiagnosisApp.ViewModels
{
    /// <summary>
    /// Shown as a tab through ITabItemViewModel: titled IMU, placed at index 1 and not chosen as
    /// the startup tab.
    /// </summary>
    public class ImuViewModel : BindableBase, ITabItemViewModel
    {
        public string Title => "IMU";

        public bool IsStartupTab => false;

        public int TabItemIndex => 1;

        /// <summary>
        /// Trim threshold for each value list: a list that reaches this count drops its oldest
        /// point right after the add, so each list holds at most 999 points between calls.
        /// </summary>
        private const int MaxPointCount = 1000;

        private VerasenseDevice connectedDevice;
        /// <summary>
        /// The setter re-raises CanExecuteChanged on SetImuOffsetCommand only when SetProperty
        /// reports an actual change, so the offset command enables or disables as a device connects
        /// or disconnects.
        /// </summary>
        public VerasenseDevice ConnectedDevice
        {
            get { return connectedDevice; }
            private set
            {
                if (SetProperty(ref connectedDevice, value))
                {
                    SetImuOffsetCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private MeasurementData currentMeasurementData;
        /// <summary>
        /// Latest reading, set on the context thread just before it is plotted; SetImuOffsetCommand
        /// copies this reference into ImuOffset.
        /// </summary>
        public MeasurementData CurrentMeasurementData
        {
            get { return currentMeasurementData; }
            private set { SetProperty(ref currentMeasurementData, value); }
        }

        private MeasurementData imuOffset;
        /// <summary>
        /// Baseline subtracted from every plotted value by the series mappers; null means no
        /// offset, because each mapper falls back to 0.
        /// </summary>
        public MeasurementData ImuOffset
        {
            get { return imuOffset; }
            private set { SetProperty(ref imuOffset, value); }
        }

        /// <summary>
        /// Combined chart holding the same three gyroscope LineSeries objects that also sit in the
        /// per-axis collections below.
        /// </summary>
        private readonly SeriesCollection gyroscopeSeriesCollection = new SeriesCollection();
        public SeriesCollection GyroscopeSeriesCollection
        {
            get { return gyroscopeSeriesCollection; }
        }

        private readonly SeriesCollection gyroscopeXSeriesCollection = new SeriesCollection();
        public SeriesCollection GyroscopeXSeriesCollection
        {
            get { return gyroscopeXSeriesCollection; }
        }

        /// <summary>
        /// All six value lists receive the same MeasurementData objects; only the series mapper
        /// decides which field a list's chart shows.
        /// </summary>
        private readonly ChartValues<MeasurementData> gyroscopeXChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> GyroscopeXChartValues
        {
            get { return gyroscopeXChartValues; }
        }

        private readonly SeriesCollection gyroscopeYSeriesCollection = new SeriesCollection();
        public SeriesCollection GyroscopeYSeriesCollection
        {
            get { return gyroscopeYSeriesCollection; }
        }

        private readonly ChartValues<MeasurementData> gyroscopeYChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> GyroscopeYChartValues
        {
            get { return gyroscopeYChartValues; }
        }

        private readonly SeriesCollection gyroscopeZSeriesCollection = new SeriesCollection();
        public SeriesCollection GyroscopeZSeriesCollection
        {
            get { return gyroscopeZSeriesCollection; }
        }

        private readonly ChartValues<MeasurementData> gyroscopeZChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> GyroscopeZChartValues
        {
            get { return gyroscopeZChartValues; }
        }

        private readonly SeriesCollection accelerometerSeriesCollection = new SeriesCollection();
        public SeriesCollection AccelerometerSeriesCollection
        {
            get { return accelerometerSeriesCollection; }
        }

        private readonly SeriesCollection accelerometerXSeriesCollection = new SeriesCollection();
        public SeriesCollection AccelerometerXSeriesCollection
        {
            get { return accelerometerXSeriesCollection; }
        }

        private readonly ChartValues<MeasurementData> accelerometerXChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> AccelerometerXChartValues
        {
            get { return accelerometerXChartValues; }
        }

        private readonly SeriesCollection accelerometerYSeriesCollection = new SeriesCollection();
        public SeriesCollection AccelerometerYSeriesCollection
        {
            get { return accelerometerYSeriesCollection; }
        }

        private readonly ChartValues<MeasurementData> accelerometerYChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> AccelerometerYChartValues
        {
            get { return accelerometerYChartValues; }
        }

        private readonly SeriesCollection accelerometerZSeriesCollection = new SeriesCollection();
        public SeriesCollection AccelerometerZSeriesCollection
        {
            get { return accelerometerZSeriesCollection; }
        }

        private readonly ChartValues<MeasurementData> accelerometerZChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> AccelerometerZChartValues
        {
            get { return accelerometerZChartValues; }
        }

        /// <summary>
        /// The X mappers produce tick counts, so each axis label value is turned back into a
        /// DateTime and shown as hours, minutes, seconds and hundredths.
        /// </summary>
        public Func<double, string> TimestampFormatter { get { return value => new DateTime((long)value).ToString("HH:mm:ss.ff"); } }

        /// <summary>
        /// Both values are in ticks to match the X mapper: 1 s is 10,000,000 ticks and 10 ms is
        /// 100,000 ticks.
        /// </summary>
        public double ChartAxisStep { get { return System.TimeSpan.FromSeconds(1).Ticks; } } // 1s

        public double ChartAxisUnit { get { return System.TimeSpan.FromMilliseconds(10).Ticks; } } // 10ms

        private double chartAxisMax;
        /// <summary>
        /// Bounds of the visible time window, updated by SetAxisLimits at startup and on each
        /// plotted reading.
        /// </summary>
        public double ChartAxisMax
        {
            get { return chartAxisMax; }
            private set { SetProperty(ref chartAxisMax, value); }
        }

        private double chartAxisMin;
        public double ChartAxisMin
        {
            get { return chartAxisMin; }
            private set { SetProperty(ref chartAxisMin, value); }
        }

        /// <summary>
        /// Context used by SensorDataReceivedHandler for chart and property updates; Send runs the
        /// update synchronously, blocking the publishing thread until it finishes.
        /// </summary>
        private readonly SynchronizationContext context;
        private readonly IRepositoryService repositoryService;
        private readonly IEventAggregator eventAggregator;

        public ImuViewModel(
            SynchronizationContext context,
            IRepositoryService repositoryService,
            IEventAggregator eventAggregator)
        {
            this.context = context;
            this.repositoryService = repositoryService;
            this.eventAggregator = eventAggregator;

            // Builds the series and subscribes to events, so the view model starts receiving data
            // as soon as it is constructed.
            Initialize();
        }

		private void Initialize()
		{
            // X is the timestamp in ticks. Y reads ImuOffset when the mapper runs, not when the
            // point is added, so a newly set offset applies to points already in the list whenever
            // they are mapped again. Example: GyroX 12 with offset GyroX 2 plots 10; with no
            // offset it plots 12.
            var gyroscopeXSeries = new LineSeries(Mappers.Xy<MeasurementData>().X(data => data.Timestamp.Ticks).Y(data => (data.GyroX - (ImuOffset?.GyroX ?? 0))))
            {
                Title = "Gyroscope X",
                Values = GyroscopeXChartValues,
                PointGeometry = null,
                LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.DarkBlue),
                Fill = new SolidColorBrush(Colors.Transparent)
            };

            var gyroscopeYSeries = new LineSeries(Mappers.Xy<MeasurementData>().X(data => data.Timestamp.Ticks).Y(data => (data.GyroY - (ImuOffset?.GyroY ?? 0))))
            {
                Title = "Gyroscope Y",
                Values = GyroscopeYChartValues,
                PointGeometry = null,
                LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.Red),
                Fill = new SolidColorBrush(Colors.Transparent)
            };

            var gyroscopeZSeries = new LineSeries(Mappers.Xy<MeasurementData>().X(data => data.Timestamp.Ticks).Y(data => (data.GyroZ - (ImuOffset?.GyroZ ?? 0))))
            {
                Title = "Gyroscope Z",
                Values = GyroscopeZChartValues,
                PointGeometry = null,
                LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.Green),
                Fill = new SolidColorBrush(Colors.Transparent)
            };

            // Each series object goes into two collections, so the single-axis chart and the
            // combined chart share one series and its value list.
            GyroscopeXSeriesCollection.Add(gyroscopeXSeries);
            GyroscopeYSeriesCollection.Add(gyroscopeYSeries);
            GyroscopeZSeriesCollection.Add(gyroscopeZSeries);

            GyroscopeSeriesCollection.Add(gyroscopeXSeries);
            GyroscopeSeriesCollection.Add(gyroscopeYSeries);
            GyroscopeSeriesCollection.Add(gyroscopeZSeries);

            var accelerometerXSeries = new LineSeries(Mappers.Xy<MeasurementData>().X(data => data.Timestamp.Ticks).Y(data => (data.AccelX- (ImuOffset?.AccelX ?? 0))))
            {
                Title = "Accelerometer X",
                Values = AccelerometerXChartValues,
                PointGeometry = null,
                LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.SkyBlue),
                Fill = new SolidColorBrush(Colors.Transparent)
            };

            var accelerometerYSeries = new LineSeries(Mappers.Xy<MeasurementData>().X(data => data.Timestamp.Ticks).Y(data => (data.AccelY - (ImuOffset?.AccelY ?? 0))))
            {
                Title = "Accelerometer Y",
                Values = AccelerometerYChartValues,
                PointGeometry = null,
                LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.Magenta),
                Fill = new SolidColorBrush(Colors.Transparent)
            };

            var accelerometerZSeries = new LineSeries(Mappers.Xy<MeasurementData>().X(data => data.Timestamp.Ticks).Y(data => (data.AccelZ - (ImuOffset?.AccelZ ?? 0))))
            {
                Title = "Accelerometer Z",
                Values = AccelerometerZChartValues,
                PointGeometry = null,
                LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.Blue),
                Fill = new SolidColorBrush(Colors.Transparent)
            };

            AccelerometerXSeriesCollection.Add(accelerometerXSeries);
            AccelerometerYSeriesCollection.Add(accelerometerYSeries);
            AccelerometerZSeriesCollection.Add(accelerometerZSeries);

            AccelerometerSeriesCollection.Add(accelerometerXSeries);
            AccelerometerSeriesCollection.Add(accelerometerYSeries);
            AccelerometerSeriesCollection.Add(accelerometerZSeries);

            // Sets an initial window around the current time before any reading arrives.
            SetAxisLimits(DateTimeOffset.Now);

            // Subscribing last means handlers only run once the series and the axis window exist.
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

        private DelegateCommand setImuOffsetCommand;
        public DelegateCommand SetImuOffsetCommand
        {
            get
            {
                // Created once and cached, so the instance bound by the view is the same one whose
                // RaiseCanExecuteChanged the ConnectedDevice setter calls.
                return setImuOffsetCommand ?? (setImuOffsetCommand = new DelegateCommand(ExecuteSetImuOffset, CanExecuteSetImuOffset));
            }
        }

        private void ExecuteSetImuOffset()
        {
            // Stores the reference, not a copy of its fields. If no reading has arrived yet, this
            // is null and plotted values fall back to no offset.
            ImuOffset = CurrentMeasurementData;
        }

        private bool CanExecuteSetImuOffset()
        {
            // Only a connected device enables the command; it does not check whether a reading
            // exists.
            return ConnectedDevice != null;
        }

        private void SetAxisLimits(DateTimeOffset now)
        {
            // The window spans 11 s: for a reading at tick T, the axis runs from T minus
            // 100,000,000 ticks to T plus 10,000,000 ticks.
            ChartAxisMax = now.Ticks + TimeSpan.FromSeconds(1).Ticks; // lets force the axis to be 1s ahead
            ChartAxisMin = now.Ticks - TimeSpan.FromSeconds(10).Ticks; //and 10s behind
        }

        private void DrawSeriesPointFrom(MeasurementData measurementData)
        {
            // Skips null so no list gets a null entry and the axis window does not move.
            if (measurementData == null)
            {
                return;
            }

            GyroscopeXChartValues.Add(measurementData);

            // Equality is checked right after a single add, so a list at 999 grows to 1000 and
            // immediately drops its oldest point back to 999.
            if (GyroscopeXChartValues.Count == MaxPointCount)
			{
                GyroscopeXChartValues.RemoveAt(0);
			}

            GyroscopeYChartValues.Add(measurementData);

            if (GyroscopeYChartValues.Count == MaxPointCount)
            {
                GyroscopeYChartValues.RemoveAt(0);
            }

            GyroscopeZChartValues.Add(measurementData);

            if (GyroscopeZChartValues.Count == MaxPointCount)
            {
                GyroscopeZChartValues.RemoveAt(0);
            }

            AccelerometerXChartValues.Add(measurementData);

            if (AccelerometerXChartValues.Count == MaxPointCount)
            {
                AccelerometerXChartValues.RemoveAt(0);
            }

            AccelerometerYChartValues.Add(measurementData);

            if (AccelerometerYChartValues.Count == MaxPointCount)
            {
                AccelerometerYChartValues.RemoveAt(0);
            }

            AccelerometerZChartValues.Add(measurementData);

            if (AccelerometerZChartValues.Count == MaxPointCount)
            {
                AccelerometerZChartValues.RemoveAt(0);
            }

            // Moves the window to the reading's own timestamp rather than the clock, so the axis
            // follows sensor time.
            SetAxisLimits(measurementData.Timestamp);
        }

        private void AppConnectedVerasenseDeviceChangedHandler(VerasenseDevice device)
        {
            ConnectedDevice = device;

            // A null device keeps the plotted history; only a non-null device clears all six
            // lists.
            if (device != null)
            {
                GyroscopeXChartValues.Clear();
				GyroscopeYChartValues.Clear();
				GyroscopeZChartValues.Clear();

                AccelerometerXChartValues.Clear();
                AccelerometerYChartValues.Clear();
                AccelerometerZChartValues.Clear();
            }
        }

        private void SensorDataReceivedHandler(SensorDataReceivedEventArgs args)
		{
            // Sensor payloads of any other type are ignored.
            if (args.SensorData is MeasurementData)
			{
                // The payload is passed as the Send state and cast back inside. The current
                // reading is set before drawing, so both updates happen together on the context
                // thread.
                context.Send((o) =>
                {
                    CurrentMeasurementData = o as MeasurementData;
                    DrawSeriesPointFrom(o as MeasurementData);
                }, args.SensorData);
            }
        }
    }
}
