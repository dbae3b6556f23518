// Stand-in for Prism 6's regions (Prism.Wpf): RegionManager.RegionName makes a region for the control
// through the adapter mapped to its type, and the view registry puts every view registered for that
// name into it, whether it was registered before or after the region was made.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;

namespace Prism.Regions
{
    public interface IRegion
    {
        string Name { get; set; }

        ObservableCollection<object> Views { get; }
    }

    public class SingleActiveRegion : IRegion
    {
        public string Name { get; set; }

        public ObservableCollection<object> Views { get; } = new ObservableCollection<object>();
    }

    public interface IRegionBehaviorFactory { }

    public class RegionBehaviorFactory : IRegionBehaviorFactory { }

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        // Prism attaches region behaviours made by the factory; the app uses none.
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory) { }

        public IRegion Initialize(object regionTarget, string regionName)
        {
            var region = CreateRegion();
            region.Name = regionName;
            Adapt(region, (T)regionTarget);
            return region;
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            // Content follows the first item of Views; Prism's adapter shows the first active
            // view, and it throws when the control already has content, which this stub does not
            // check.
            region.Views.CollectionChanged += (s, e) => regionTarget.Content = region.Views.FirstOrDefault();
        }

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            mappings[controlType] = adapter;
        }

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (var type = controlType; type != null; type = type.BaseType)
            {
                if (mappings.TryGetValue(type, out var adapter))
                {
                    return adapter;
                }
            }
            throw new KeyNotFoundException($"No region adapter is mapped to {controlType}.");
        }
    }

    public interface IRegionViewRegistry
    {
        void RegisterViewWithRegion(string regionName, Type viewType);

        /// <summary>
        /// AddRegion is not a member of Prism's IRegionViewRegistry; here it is how RegionManager
        /// hands each new region to the registry.
        /// </summary>
        void AddRegion(IRegion region);
    }

    public class RegionViewRegistry : IRegionViewRegistry
    {
        private readonly List<KeyValuePair<string, Type>> registrations = new List<KeyValuePair<string, Type>>();
        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            registrations.Add(new KeyValuePair<string, Type>(regionName, viewType));
            if (regions.TryGetValue(regionName, out var region))
            {
                region.Views.Add(ServiceLocator.Current.GetInstance(viewType));
            }
        }

        public void AddRegion(IRegion region)
        {
            regions[region.Name] = region;
            foreach (var registration in registrations.Where(r => r.Key == region.Name).ToList())
            {
                region.Views.Add(ServiceLocator.Current.GetInstance(registration.Value));
            }
        }
    }

    public static class RegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adapter = ServiceLocator.Current.GetInstance<RegionAdapterMappings>().GetMapping(d.GetType());
            ServiceLocator.Current.GetInstance<IRegionViewRegistry>().AddRegion(adapter.Initialize(d, (string)e.NewValue));
        }
    }
}
