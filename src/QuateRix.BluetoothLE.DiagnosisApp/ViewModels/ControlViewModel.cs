/*
 * Records incoming sensor data during a user-started calibration run and writes it to a CSV file
 * when the run is stopped. Device-change events set ConnectedDevice, and both it and IsCalibrating
 * decide whether the Start and Stop commands can run, re-raising their CanExecuteChanged on each
 * change. Start empties the buffer and sets the flag; while the flag is set, each
 * SensorDataReceived event appends its data; Stop clears the flag and hands the buffered
 * MeasurementData entries to the calibration controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using QuateRix.BluetoothLE.Verasense;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Models;
using QuateRix.Common.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.Runtime.CompilerServices;
using QuateRix.Common.Controllers;

namespace QuateRix.BluetoothLE.DiagnosisApp.ViewModels
{
    public class ControlViewModel : BindableBase
    {
        private VerasenseDevice connectedDevice;
        public VerasenseDevice ConnectedDevice
        {
            get { return this.connectedDevice; }
            private set
            {
                if (SetProperty(ref this.connectedDevice, value))
                {
                    this.StartCalibrationCommand.RaiseCanExecuteChanged();
                    this.StopCalibrationCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private bool isCalibrating;
        public bool IsCalibrating
        {
            get { return isCalibrating; }
            private set
            {
                if (SetProperty(ref this.isCalibrating, value))
                {
                    this.StartCalibrationCommand.RaiseCanExecuteChanged();
                    this.StopCalibrationCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Every SensorData received while calibrating, of any subtype; cleared only when the next
        /// run starts, so after Stop it still holds the last run.
        /// </summary>
        private readonly List<SensorData> calibrationData = new List<SensorData>();
        private readonly ICalibrationController calibrationController;
        private readonly IRepositoryService repositoryService;
        private readonly IEventAggregator eventAggregator;

        public ControlViewModel(ICalibrationController calibrationController, IRepositoryService repositoryService, IEventAggregator eventAggregator)
        {
            this.calibrationController = calibrationController;
            this.repositoryService = repositoryService;
            this.eventAggregator = eventAggregator;

            this.Initialize();
        }

        private void Initialize()
        {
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



        private DelegateCommand startCalibrationCommand;
        public DelegateCommand StartCalibrationCommand
        {
            get { return this.startCalibrationCommand ?? (this.startCalibrationCommand = new DelegateCommand(ExecuteStartCalibration, CanExecuteStartCalibration)); }
        }
        private void ExecuteStartCalibration()
        {
            // Clearing before setting the flag makes each run start with an empty buffer.
            this.CleanUpCalibration();
            this.IsCalibrating = true;
        }
        private bool CanExecuteStartCalibration()
        {
            // Start needs a device and no run in progress; Stop needs a device and a run, so with
            // a device connected exactly one of them is enabled.
            return this.ConnectedDevice != null && !this.IsCalibrating;
        }

        private DelegateCommand stopCalibrationCommand;
        public DelegateCommand StopCalibrationCommand
        {
            get { return this.stopCalibrationCommand ?? (this.stopCalibrationCommand = new DelegateCommand(ExecuteStopCalibration, CanExecuteStopCalibration)); }
        }
        private void ExecuteStopCalibration()
        {
            // Clearing the flag first makes the event handler drop further data before the buffer
            // is handed over for saving.
            this.IsCalibrating = false;

            // File name uses local time to the second (yyyyMMdd_HHmmss); OfType passes only
            // MeasurementData entries and filters out other SensorData kinds in the buffer.
            this.calibrationController.SaveCalibrationDataToCsv(
                $"calibration_{DateTime.Now.ToString("yyyyMMdd_HHmmss")}.csv",
                this.calibrationData.OfType<MeasurementData>());
        }
        private bool CanExecuteStopCalibration()
        {
            return this.ConnectedDevice != null && this.IsCalibrating;
        }

        private void CleanUpCalibration()
        {
            this.calibrationData.Clear();
        }

        private void AppConnectedVerasenseDeviceChangedHandler(VerasenseDevice device)
        {
            this.ConnectedDevice = device;
        }

        private void SensorDataReceivedHandler(SensorDataReceivedEventArgs args)
        {
            // Data arriving outside a run is dropped.
            if (!this.IsCalibrating)
            {
                return;
            }
            this.calibrationData.Add(args.SensorData);
        }
    }
}
