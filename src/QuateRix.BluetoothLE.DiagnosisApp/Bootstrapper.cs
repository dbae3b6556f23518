/*
 * Sets up the WPF diagnosis app on Prism with a Unity container. It registers services, maps views
 * to view models by naming convention, adds a TabControl region adapter, attaches views to named
 * regions and shows the shell as the main window. UnityBootstrapper calls these overrides in
 * sequence during startup. The container is filled first because the view model factory, the
 * region adapter and the shell are all resolved from it afterwards.
 */
using QuateRix.BluetoothLE.Controllers;
using QuateRix.BluetoothLE.DiagnosisApp.Views;
using QuateRix.BluetoothLE.Services;
using QuateRix.BluetoothLE.Verasense.Controllers;
using QuateRix.BluetoothLE.Verasense.Models;
using QuateRix.Common.Loggers;
using QuateRix.Common.Services;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Unity;
using CommonServiceLocator;
using Prism.Mvvm;
using QuateRix.Common.Controllers;

namespace QuateRix.BluetoothLE.DiagnosisApp
{
    public class Bootstrapper : UnityBootstrapper
    {
        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            // Registers the synchronization context of the thread running the bootstrapper, so
            // types resolved later can receive it as a dependency.
            Container.RegisterInstance(SynchronizationContext.Current);
            // One RepositoryService instance is shared by every resolution, while the RegisterType
            // mappings below give a new instance on each resolve.
            Container.RegisterInstance<IRepositoryService>(new RepositoryService());
            Container.RegisterType<IBluetoothLEDeviceRepository, BluetoothLEDeviceRepository>();
            Container.RegisterType<IBluetoothLEService, BluetoothLEService>();
            Container.RegisterType<IDeviceController<VerasenseDevice>, VerasenseDeviceController>();
            Container.RegisterType<ICalibrationController, ThilaCalibrationController>();
        }

        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();

            // Example: QuateRix.BluetoothLE.DiagnosisApp.Views.DiagnosisViews.RssiChartView has
            // every "Views." replaced, giving ...ViewModels.DiagnosisViewModels.RssiChartView, and
            // ends with "View", so "Model" is appended to give RssiChartViewModel; a name like
            // Shell gets "ViewModel" instead.
            ViewModelLocationProvider.SetDefaultViewTypeToViewModelTypeResolver((viewType) =>
            {
                var viewName = viewType.FullName;
                viewName = viewName.Replace("Views.", "ViewModels.");
                var suffix = viewName.EndsWith("View") ? "Model" : "ViewModel";
                var viewModelName = String.Format(CultureInfo.InvariantCulture, "{0}{1}", viewName, suffix);
                // The view model must live in the view's own assembly, and throwOnError makes a
                // missing type throw instead of returning null.
                return viewType.GetTypeInfo().Assembly.GetType(viewModelName, true);
            });

            // View models are built by the container, so their constructor dependencies are
            // injected.
            ViewModelLocationProvider.SetDefaultViewModelFactory((type) => Container.Resolve(type));
        }

        protected override ILoggerFacade CreateLogger()
        {
            return new Log4netLogger();
        }

        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var mappings = base.ConfigureRegionAdapterMappings();
            // The adapter is resolved from the container so its IRegionBehaviorFactory is
            // injected.
            mappings.RegisterMapping(typeof(TabControl), Container.Resolve<TabControlRegionAdapter>());
            return mappings;
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();

            var viewRegistry = Container.Resolve<IRegionViewRegistry>();
            viewRegistry.RegisterViewWithRegion(RegionNames.ConnectedBluetoothLEDeviceRegion, typeof(ConnectedBluetoothLEDeviceView));
            // Registration order here does not set tab order, because the adapter sorts tabs by
            // TabItemIndex.
            viewRegistry.RegisterViewWithRegion(RegionNames.TabRegion, typeof(DiagnosisView));
            viewRegistry.RegisterViewWithRegion(RegionNames.TabRegion, typeof(ImuView));
            viewRegistry.RegisterViewWithRegion(RegionNames.TabRegion, typeof(CdcView));
            viewRegistry.RegisterViewWithRegion(RegionNames.ControllerRegion, typeof(ControlView));

            // Throws InvalidCastException if the shell is not a Window.
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();
        }

        protected override DependencyObject CreateShell()
        {
            return ServiceLocator.Current.GetInstance<Shell>();
        }

        protected override void InitializeModules()
        {          
            base.InitializeModules();
        }

        protected override void ConfigureModuleCatalog()
        {
            var type = typeof(QuateRix.BluetoothLE.DiagnosisApp.BluetoothLEModule);
            // The module is registered by name and assembly-qualified type name, and Prism's
            // module manager creates and initializes it later.
            this.ModuleCatalog.AddModule(new ModuleInfo(type.Name, type.AssemblyQualifiedName));
        }
    }
}
