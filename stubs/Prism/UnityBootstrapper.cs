// Stand-in for Prism 6's UnityBootstrapper and modularity (Prism.Wpf and Prism.Unity): Run calls the
// steps in Prism's order, over a Unity container that holds Prism's services as singletons.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using Prism.Events;
using Prism.Logging;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Unity;

namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public class ModuleInfo
    {
        public ModuleInfo() { }

        public ModuleInfo(string name, string type)
        {
            ModuleName = name;
            ModuleType = type;
        }

        public string ModuleName { get; set; }

        public string ModuleType { get; set; }
    }

    public class ModuleCatalog
    {
        public List<ModuleInfo> Modules { get; } = new List<ModuleInfo>();

        public void AddModule(ModuleInfo moduleInfo) => Modules.Add(moduleInfo);
    }
}

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; protected set; }

        protected ILoggerFacade Logger { get; set; }

        protected ModuleCatalog ModuleCatalog { get; set; }

        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            Logger = CreateLogger();
            ModuleCatalog = new ModuleCatalog();
            ConfigureModuleCatalog();
            Container = new UnityContainer();
            ConfigureContainer();
            ServiceLocator.SetLocatorProvider(() => Container.Resolve<IServiceLocator>());
            ConfigureViewModelLocator();
            ConfigureRegionAdapterMappings();
            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }
            InitializeModules();
        }

        protected abstract ILoggerFacade CreateLogger();

        protected virtual void ConfigureModuleCatalog() { }

        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance(Logger);
            Container.RegisterInstance(ModuleCatalog);
            Container.RegisterInstance<IServiceLocator>(new UnityServiceLocatorAdapter(Container));
            Container.RegisterSingleton<IEventAggregator, EventAggregator>();
            Container.RegisterSingleton<RegionAdapterMappings>();
            Container.RegisterSingleton<IRegionViewRegistry, RegionViewRegistry>();
            Container.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
        }

        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.SetDefaultViewModelFactory(type => Container.Resolve(type));
        }

        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var mappings = Container.Resolve<RegionAdapterMappings>();
            // Only ContentControl gets an adapter here; Prism also maps Selector and ItemsControl,
            // so a region on another control throws KeyNotFoundException from GetMapping.
            mappings.RegisterMapping(typeof(ContentControl), Container.Resolve<ContentControlRegionAdapter>());
            return mappings;
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell() { }

        protected virtual void InitializeModules()
        {
            // Modules are made and initialized in catalog order; Prism's module manager, which
            // orders them by their dependencies, takes no part.
            foreach (var moduleInfo in ModuleCatalog.Modules)
            {
                ((IModule)Container.Resolve(Type.GetType(moduleInfo.ModuleType, true))).Initialize();
            }
        }
    }

    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key) => container.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => container.ResolveAll(serviceType);
    }
}
