/*
 * Plots six sensor channels of incoming MeasurementData as scrolling line charts, optionally
 * relative to a captured baseline reading. The constructor builds the series and subscribes to two
 * aggregator events. For each SensorDataReceived event carrying a measurement, the work is posted
 * through the injected SynchronizationContext; there the measurement becomes
 * CurrentMeasurementData, is appended to all six value collections, and moves the time-axis
 * window. A non-null device-change event stores the device and clears the plots. The SetCdcOffset
 * command stores the current measurement in CdcOffset, which every series mapper subtracts when it
 * computes a Y value.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using QuateRix.BluetoothLE.Verasense;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Models;
using QuateRix.Common.Services;
using QuateRix.Common.UI.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace QuateRix.BluetoothLE.DiagnosisApp.ViewModels
{
    /// <summary>
    /// Tab view model whose tab metadata properties below are constants: labelled CDC, not the
    /// startup tab, index 0.
    /// </summary>
    public class CdcViewModel : BindableBase, ITabItemViewModel
    {
        public string Title
        {
            get { return "CDC"; }
        }

        public bool IsStartupTab
        {
            get { return false; }
        }

        public int TabItemIndex
        {
            get { return 0; }
        }

        private VerasenseDevice _connectedDevice;
        public VerasenseDevice ConnectedDevice
        {
            get { return this._connectedDevice; }
            private set
            {
                // SetProperty returns true only when the reference actually changes, so the offset
                // command's enabled state is re-queried just on a real device change.
                if (SetProperty(ref this._connectedDevice, value))
                {
                    this.SetCdcOffsetCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Latest measurement set by SensorDataReceivedHandler; it is the value SetCdcOffsetCommand
        /// stores as the baseline.
        /// </summary>
        private MeasurementData _currentMeasurementData;
        public MeasurementData CurrentMeasurementData
        {
            get { return _currentMeasurementData; }
            private set
            {
                SetProperty(ref this._currentMeasurementData, value);
            }
        }

        /// <summary>
        /// Baseline reading; while null, each series mapper subtracts 0 and raw values are plotted.
        /// </summary>
        private MeasurementData _cdcOffset;
        public MeasurementData CdcOffset
        {
            get { return _cdcOffset; }
            private set
            {
                SetProperty(ref this._cdcOffset, value);
            }
        }

        /// <summary>
        /// Holds the six line series in the order left A, B, C, then right A, B, C, built once in
        /// Initialize.
        /// </summary>
        private readonly SeriesCollection wingSensorSeriesCollection = new SeriesCollection();
        public SeriesCollection WingSensorSeriesCollection
        {
            get { return wingSensorSeriesCollection; }
        }

        /// <summary>
        /// All six collections receive the same MeasurementData objects; only each series' mapper
        /// decides which sensor field is plotted.
        /// </summary>
        private readonly ChartValues<MeasurementData> leftWingAChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> LeftWingAChartValues
        {
            get { return leftWingAChartValues; }
        }

        private readonly ChartValues<MeasurementData> leftWingBChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> LeftWingBChartValues
        {
            get { return leftWingBChartValues; }
        }

        private readonly ChartValues<MeasurementData> leftWingCChartValues= new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> LeftWingCChartValues
        {
            get { return leftWingCChartValues; }
        }

        private readonly ChartValues<MeasurementData> rightWingAChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> RightWingAChartValues
        {
            get { return rightWingAChartValues; }
        }

        private readonly ChartValues<MeasurementData> rightWingBChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> RightWingBChartValues
        {
            get { return rightWingBChartValues; }
        }

        private readonly ChartValues<MeasurementData> rightWingCChartValues = new ChartValues<MeasurementData>();
        public ChartValues<MeasurementData> RightWingCChartValues
        {
            get { return rightWingCChartValues; }
        }

        /// <summary>
        /// X values are DateTimeOffset.Ticks, the clock reading without the UTC offset, so
        /// rebuilding a DateTime from them shows the measurement's own clock time with two
        /// fractional-second digits.
        /// </summary>
        public Func<double, string> TimestampFormatter
        {
            get { return value => new DateTime((long)value).ToString("HH:mm:ss.ff"); }
        }

        public double ChartAxisStep
        {
            // Label step of one second expressed in ticks (10,000,000) to match the tick-based X
            // values.
            get { return TimeSpan.FromSeconds(1).Ticks; }
        }

        public double ChartAxisUnit
        {
            // 10 ms in ticks, i.e. 100,000.
            get { return TimeSpan.FromMilliseconds(10).Ticks; }
        }

        /// <summary>
        /// Visible X range, moved by SetAxisLimits; see that method for the window size.
        /// </summary>
        private double chartAxisMax;
        public double ChartAxisMax
        {
            get { return this.chartAxisMax; }
            private set { this.SetProperty(ref this.chartAxisMax, value); }
        }

        private double chartAxisMin;
        public double ChartAxisMin
        {
            get { return this.chartAxisMin; }
            private set { this.SetProperty(ref this.chartAxisMin, value); }
        }

        /// <summary>
        /// Trim threshold for DrawSeriesPointFrom; because the trim runs once Count reaches this
        /// value, each collection holds at most 999 points after a draw.
        /// </summary>
        private const int MaxPointCount = 1000;

        /// <summary>
        /// Context used to move sensor events onto its thread before they touch bound properties
        /// and chart collections.
        /// </summary>
        private readonly SynchronizationContext context;
        private readonly IRepositoryService repositoryService;
        private readonly IEventAggregator eventAggregator;

        public CdcViewModel(SynchronizationContext context, IRepositoryService repositoryService, IEventAggregator eventAggregator)
        {
            this.context = context;
            this.repositoryService = repositoryService;
            this.eventAggregator = eventAggregator;

            this.Initialize();
        }

        private void Initialize()
        {
            // Y is the raw Sensor1 value minus the baseline's Sensor1, read from CdcOffset each
            // time the mapper runs rather than stored per point; e.g. raw 120 with offset 100
            // plots 20, and with no offset 120. The other five series repeat this for Sensor2 to
            // Sensor6.
            var leftWingASeries = new LineSeries(
                Mappers.Xy<MeasurementData>()
                    .X(data => data.Timestamp.Ticks)
                    .Y(data => data.Sensor1 - (this.CdcOffset?.Sensor1 ?? 0)))
            {
                // Null point geometry and zero smoothness draw plain straight segments without
                // markers; the transparent fill leaves the area under the line empty.
                Title = "Left Wing-A",
                Values = this.LeftWingAChartValues,
                PointGeometry = null,
                LineSmoothness = 0,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.DarkBlue),
                Fill = new SolidColorBrush(Colors.Transparent)
            };
            var leftWingBSeries = new LineSeries(
                Mappers.Xy<MeasurementData>()
                    .X(data => data.Timestamp.Ticks)
                    .Y(data => data.Sensor2 - (this.CdcOffset?.Sensor2 ?? 0)))
            {
                Title = "Left Wing-B",
                Values = this.LeftWingBChartValues,
                PointGeometry = null,
                LineSmoothness = 0,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.Red),
                Fill = new SolidColorBrush(Colors.Transparent)
            };
            var leftWingCSeries = new LineSeries(
                Mappers.Xy<MeasurementData>()
                    .X(data => data.Timestamp.Ticks)
                    .Y(data => data.Sensor3 - (this.CdcOffset?.Sensor3 ?? 0)))
            {
                Title = "Left Wing-C",
                Values = this.LeftWingCChartValues,
                PointGeometry = null,
                LineSmoothness = 0,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.Green),
                Fill = new SolidColorBrush(Colors.Transparent)
            };
            var rightWingASeries = new LineSeries(
                Mappers.Xy<MeasurementData>()
                    .X(data => data.Timestamp.Ticks)
                    .Y(data => data.Sensor4 - (this.CdcOffset?.Sensor4 ?? 0)))
            {
                Title = "Right Wing-A",
                Values = this.RightWingAChartValues,
                PointGeometry = null,
                LineSmoothness = 0,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.SkyBlue),
                Fill = new SolidColorBrush(Colors.Transparent)
            };
            var rightWingBSeries = new LineSeries(
                Mappers.Xy<MeasurementData>()
                    .X(data => data.Timestamp.Ticks)
                    .Y(data => data.Sensor5 - (this.CdcOffset?.Sensor5 ?? 0)))
            {
                Title = "Right Wing-B",
                Values = this.RightWingBChartValues,
                PointGeometry = null,
                LineSmoothness = 0,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.Magenta),
                Fill = new SolidColorBrush(Colors.Transparent)
            };
            var rightWingCSeries = new LineSeries(
                Mappers.Xy<MeasurementData>()
                    .X(data => data.Timestamp.Ticks)
                    .Y(data => data.Sensor6 - (this.CdcOffset?.Sensor6 ?? 0)))
            {
                Title = "Right Wing-C",
                Values = this.RightWingCChartValues,
                PointGeometry = null,
                LineSmoothness = 0,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.Blue),
                Fill = new SolidColorBrush(Colors.Transparent)
            };


            // Series are added in sensor order, Sensor1 to Sensor6.
            this.WingSensorSeriesCollection.Add(leftWingASeries);
            this.WingSensorSeriesCollection.Add(leftWingBSeries);
            this.WingSensorSeriesCollection.Add(leftWingCSeries);
            this.WingSensorSeriesCollection.Add(rightWingASeries);
            this.WingSensorSeriesCollection.Add(rightWingBSeries);
            this.WingSensorSeriesCollection.Add(rightWingCSeries);

            // Seeds the axis window around the current time so the empty chart has a range before
            // the first measurement.
            this.SetAxisLimits(DateTimeOffset.Now);

            // With Prism's default thread option these handlers run on the publisher's thread,
            // which is why SensorDataReceivedHandler posts its work through the context.
            this.eventAggregator.GetEvent<AppConnectedVerasenseDeviceChanged>().Subscribe(AppConnectedVerasenseDeviceChangedHandler);
            this.eventAggregator.GetEvent<SensorDataReceived>().Subscribe(SensorDataReceivedHandler);
        }

        private DelegateCommand loadedCommand;
        public DelegateCommand LoadedCommand
        {
            get { return this.loadedCommand ?? (this.loadedCommand = new DelegateCommand(ExecuteLoaded)); }
        }
        private void ExecuteLoaded()
        {
        }

        private DelegateCommand unloadedCommand;
        public DelegateCommand UnloadedCommand
        {
            get { return this.unloadedCommand ?? (this.unloadedCommand = new DelegateCommand(ExecuteUnloaded)); }
        }
        private void ExecuteUnloaded()
        {
        }


        private DelegateCommand setCdcOffsetCommand;

        public DelegateCommand SetCdcOffsetCommand
        {
            get { return this.setCdcOffsetCommand ?? (this.setCdcOffsetCommand = new DelegateCommand(ExecuteSetCdcOffset, CanExecuteSetCdcOffset)); }
        }

        /// <summary>
        /// Stores the same MeasurementData object as the baseline; if no measurement has arrived
        /// yet it stays null and every series plots raw values.
        /// </summary>
        private void ExecuteSetCdcOffset()
        {
            CdcOffset = CurrentMeasurementData;
        }
        private bool CanExecuteSetCdcOffset()
        {
            // Enabled only with a connected device; the ConnectedDevice setter re-raises
            // CanExecuteChanged.
            return this.ConnectedDevice != null;
        }

        /// <summary>
        /// Window spans 10 s before to 1 s after the given time; for time T the min is T −
        /// 100,000,000 ticks and the max T + 10,000,000 ticks.
        /// </summary>
        private void SetAxisLimits(DateTimeOffset now)
        {

            ChartAxisMax = now.Ticks + TimeSpan.FromSeconds(1).Ticks;
            ChartAxisMin = now.Ticks - TimeSpan.FromSeconds(10).Ticks;
        }

        private void DrawSeriesPointFrom(MeasurementData measurementData)
        {
            // Guards against the 'as' casts in SensorDataReceivedHandler yielding null.
            if (measurementData == null)
                return;

            // Add first, then trim: a collection that reaches 1000 drops its oldest point at index
            // 0 and returns to 999, giving a sliding window of recent samples.
            this.LeftWingAChartValues.Add(measurementData);
            if (this.LeftWingAChartValues.Count == MaxPointCount)
                this.LeftWingAChartValues.RemoveAt(0);

            this.LeftWingBChartValues.Add(measurementData);
            if (this.LeftWingBChartValues.Count == MaxPointCount)
                this.LeftWingBChartValues.RemoveAt(0);

            this.LeftWingCChartValues.Add(measurementData);
            if (this.LeftWingCChartValues.Count == MaxPointCount)
                this.LeftWingCChartValues.RemoveAt(0);

            this.RightWingAChartValues.Add(measurementData);
            if (this.RightWingAChartValues.Count == MaxPointCount)
                this.RightWingAChartValues.RemoveAt(0);

            this.RightWingBChartValues.Add(measurementData);
            if (this.RightWingBChartValues.Count == MaxPointCount)
                this.RightWingBChartValues.RemoveAt(0);

            this.RightWingCChartValues.Add(measurementData);
            if (this.RightWingCChartValues.Count == MaxPointCount)
                this.RightWingCChartValues.RemoveAt(0);


            // The axis follows the newest measurement's timestamp, not the wall clock, so the view
            // tracks device time.
            this.SetAxisLimits(measurementData.Timestamp);
        }

        private void AppConnectedVerasenseDeviceChangedHandler(VerasenseDevice device)
        {
            this.ConnectedDevice = device;
            // Plots are cleared only when a device is set; a null device leaves the last trace on
            // screen, and CdcOffset is not reset in either case.
            if (device != null)
            {
                this.LeftWingAChartValues.Clear();
                this.LeftWingBChartValues.Clear();
                this.LeftWingCChartValues.Clear();
                this.RightWingAChartValues.Clear();
                this.RightWingBChartValues.Clear();
                this.RightWingCChartValues.Clear();
            }
        }
        private void SensorDataReceivedHandler(SensorDataReceivedEventArgs args)
        {
            // Other SensorData types are ignored by this view.
            if (args.SensorData is MeasurementData)
            {
                // Post queues the delegate on the context, so CurrentMeasurementData and the chart
                // collections change only on that context's thread; the data travels as the state
                // argument.
                this.context.Post(
                    o =>
                    {
                        this.CurrentMeasurementData = o as MeasurementData;
                        this.DrawSeriesPointFrom(o as MeasurementData);
                    },
                    args.SensorData);
            }
        }
    }
}
