/*
 * Collects advertisement RSSI readings per MAC address and, every 200 ms on the dispatcher, folds
 * each address's readings that arrived since the last tick into one averaged RssiSample appended
 * to that address's chart series. Loaded subscribes to the watcher, advertisement and
 * connected-device events, starts scanning and starts the timer; Unloaded removes the
 * subscriptions, stops the timer and stops scanning. When the connected device becomes non-null,
 * the scan and timer stop, and they restart when it becomes null. Event handlers write raw
 * readings into rssiDictionary, the timer reads them into RssiSamplesDictionary, and the selected
 * series drives RssiAverage.
 */
using LiveCharts;
using LiveCharts.Configurations;
using QuateRix.BluetoothLE.DiagnosisApp.Models;
using QuateRix.BluetoothLE.Models;
using QuateRix.BluetoothLE.Services;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace QuateRix.BluetoothLE.DiagnosisApp.ViewModels.DiagnosisViewModels
{
  public class RssiChartViewModel : BindableBase
  {
    /// <summary>
    /// Timer period in milliseconds; each tick adds at most one point per address.
    /// </summary>
    private const double RssiGrabInterval = 200;

    /// <summary>
    /// One chart series per MAC address, with point indexes 1, 2, 3 and so on in append order.
    /// </summary>
    private readonly ConcurrentObservableDictionary<string, ChartValues<RssiSample>> rssiSamplesDictionary = new ConcurrentObservableDictionary<string, ChartValues<RssiSample>>();
    public ConcurrentObservableDictionary<string, ChartValues<RssiSample>> RssiSamplesDictionary
    {
      get { return rssiSamplesDictionary; }
    }

    private KeyValuePair<string, ChartValues<RssiSample>>? selectedRssiSamples;
    /// <summary>
    /// Setting recomputes RssiAverage as the plain mean of the series' point averages, or 0 when
    /// cleared, so points are not weighted by reading count: a point of 2 readings at -60 and one
    /// of 8 at -70 give -65.
    /// </summary>
    public KeyValuePair<string, ChartValues<RssiSample>>? SelectedRssiSamples
    {
      get { return selectedRssiSamples; }
      set
      {
        if (SetProperty(ref selectedRssiSamples, value))
        {
          if (SelectedRssiSamples.HasValue)
          {
            RssiAverage = SelectedRssiSamples.Value.Value.Average(R => R.RawSignalStrengthInDBmAverage);
          }
          else { RssiAverage = 0; }
        }
      }
    }

    private double rssiAverage;
    public double RssiAverage
    {
      get { return rssiAverage; }
      private set { SetProperty(ref rssiAverage, value); }
    }

    #region Services
    private readonly IBluetoothLEService bluetoothLEService;
    private readonly Common.Services.IRepositoryService repositoryService;
    private readonly Prism.Events.IEventAggregator eventAggregator;
    private readonly SynchronizationContext context;
    #endregion

    public RssiChartViewModel(IBluetoothLEService bluetoothLEService,
      Common.Services.IRepositoryService repositoryService,
      Prism.Events.IEventAggregator eventAggregator,
      SynchronizationContext context)
    {
      this.bluetoothLEService = bluetoothLEService;
      this.repositoryService = repositoryService;
      this.eventAggregator = eventAggregator;
      this.context = context;
      Initialize();
    }

    private void Initialize()
    {
      // Registers the LiveCharts mapping for RssiSample globally: Index on x and the average dBm
      // on y.
      Charting.For<RssiSample>(Mappers.Xy<RssiSample>().X(model => model.Index).Y(model => model.RawSignalStrengthInDBmAverage));
      // A DispatcherTimer raises Tick on the dispatcher thread, so the chart series are only
      // appended to from there.
      rssiGrabberTimer = new DispatcherTimer(DispatcherPriority.DataBind);
      rssiGrabberTimer.Interval = TimeSpan.FromMilliseconds(RssiGrabInterval);
      rssiGrabberTimer.Tick += RssiGrabberTimer_Tick;
    }

    #region LoadedCommand
    private DelegateCommand loadedCommand;
    public DelegateCommand LoadedCommand
    {
      get { return loadedCommand ?? (loadedCommand = new DelegateCommand(ExecuteLoaded)); }
    }

    private void ExecuteLoaded()
    {
      this.eventAggregator.GetEvent<BluetoothLEDeviceWatcherStatusChanged>().Subscribe(BluetoothLEDeviceWatcherStatusChangedHandler);
      this.eventAggregator.GetEvent<BluetoothLEAdvertisementReceived>().Subscribe(BluetoothLEAdvertisementReceivedHandler);
      this.eventAggregator.GetEvent<AppConnectedVerasenseDeviceChanged>().Subscribe(AppConnectedVerasenseDeviceChangedHandler);
      this.bluetoothLEService.Scan();
      rssiGrabberTimer.Start();
    }
    #endregion

    #region UnloadedCommand
    private DelegateCommand unloadedCommand;
    public DelegateCommand UnloadedCommand
    {
      get { return unloadedCommand ?? (unloadedCommand = new DelegateCommand(ExecuteUnloaded)); }
    }

    private async void ExecuteUnloaded()
    {
      // These handler references must match the ones passed to Subscribe in ExecuteLoaded for the
      // unsubscribe to take effect.
      this.eventAggregator.GetEvent<BluetoothLEDeviceWatcherStatusChanged>().Unsubscribe(BluetoothLEDeviceWatcherStatusChangedHandler);
      this.eventAggregator.GetEvent<BluetoothLEAdvertisementReceived>().Unsubscribe(BluetoothLEAdvertisementReceivedHandler);
      this.eventAggregator.GetEvent<AppConnectedVerasenseDeviceChanged>().Unsubscribe(AppConnectedVerasenseDeviceChangedHandler);
      rssiGrabberTimer.Stop();
      await this.bluetoothLEService.StopScanAsync();
    }
    #endregion

    private void BluetoothLEDeviceWatcherStatusChangedHandler(bool isWatcherActive)
    {
    }

    /// <summary>
    /// Raw readings per MAC address; nothing removes them, so each tick selects new readings by
    /// timestamp.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentBag<Rssi>> rssiDictionary = new ConcurrentDictionary<string, ConcurrentBag<Rssi>>();

    private void BluetoothLEAdvertisementReceivedHandler(BluetoothLEAdvertisementDisplay args)
    {
      // The first reading of an address creates its bag; later ones go into the existing bag.
      rssiDictionary.AddOrUpdate(args.MacAddress, new ConcurrentBag<Rssi>() { args.Rssi }, (k, v) =>
      {
        v.Add(args.Rssi);
        return v;
      });
    }

    private async void AppConnectedVerasenseDeviceChangedHandler(Verasense.Models.VerasenseDevice device)
    {
      // With no device, scanning and the timer restart; with a device, both stop.
      if (device == null)
      {
        bluetoothLEService.Scan();
        rssiGrabberTimer.Start();
      }
      else
      {
        rssiGrabberTimer.Stop();
        await bluetoothLEService.StopScanAsync();
      }
    }

    DateTimeOffset? lastGrabbedTimestamp;
    DispatcherTimer rssiGrabberTimer;
    private void RssiGrabberTimer_Tick(object sender, EventArgs e)
    {
      foreach (var rssiSample in rssiDictionary)
      {
        List<Rssi> rssis = new List<Rssi>();
        // On the first tick every stored reading counts; after that, only readings strictly newer
        // than the previous cutoff count, so with a cutoff of 10.400 s, a reading at 10.400 s is
        // skipped and one at 10.450 s is taken.
        if (!lastGrabbedTimestamp.HasValue)
        {
          rssis.AddRange(rssiSample.Value.OrderBy(R => R.Timestamp));
        }
        else
        {
          rssis.AddRange(rssiSample.Value.Where(R => R.Timestamp > lastGrabbedTimestamp.Value).OrderBy(R => R.Timestamp));
        }
        // An address with no new readings gets no point this tick, so series of different devices
        // can differ in length.
        if (rssis.Count > 0)
        {
          var rssiSampleDisplay = new RssiSample()
          {
            BeginTimestamp = rssis.Min(R => R.Timestamp),
            EndTimestamp = rssis.Max(R => R.Timestamp),
            RawSignalStrengthInDBmAverage = rssis.Average(R => R.RawSignalStrengthInDBm),
            RssiSampleCount = rssis.Count
          };
          lock (rssiSamplesDictionary)
          {
            if (rssiSamplesDictionary.ContainsKey(rssiSample.Key))
            {
              // Index follows the series length: a series that already has 4 points gives this one
              // an Index of 5, keeping x consecutive from 1.
              rssiSampleDisplay.Index = rssiSamplesDictionary[rssiSample.Key].Count + 1;
              rssiSamplesDictionary[rssiSample.Key].Add(rssiSampleDisplay);
            }
            else
            {
              // A new address starts its series with this point at the default Index of 1.
              rssiSamplesDictionary.Add(rssiSample.Key, new ChartValues<RssiSample>() { rssiSampleDisplay });
            }
          }
        }
      }
      if (rssiDictionary.Count > 0)
      {
        // The cutoff is the newest timestamp across all addresses, shared by every address; a
        // reading is charted later only if its timestamp exceeds it.
        lastGrabbedTimestamp = rssiDictionary.Values.Max(R => R.Max(R2 => R2.Timestamp));
      }
      // The selected pair refers to the same ChartValues object as the dictionary, so a point
      // appended above is included in this average.
      if (SelectedRssiSamples.HasValue)
      {
        RssiAverage = SelectedRssiSamples.Value.Value.Average(R => R.RawSignalStrengthInDBmAverage);
      }
    }
  }
}
