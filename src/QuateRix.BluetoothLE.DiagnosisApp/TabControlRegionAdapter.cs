/*
 * Hosts a Prism region's views in a WPF TabControl. Adapt keeps the tab items sorted by their
 * DataContext's TabItemIndex. As views are added to the region, it adds only those whose
 * DataContext implements ITabItemViewModel and selects the one marked as startup tab. The
 * startupTab field persists across additions, so a second, different startup tab throws.
 */
using QuateRix.Common.UI.ViewModels;
using Prism.Regions;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace QuateRix.BluetoothLE.DiagnosisApp
{
    public class TabControlRegionAdapter : RegionAdapterBase<TabControl>
    {
        /// <summary>
        /// Holds the first startup tab's view model, or null until one has been added.
        /// </summary>
        ITabItemViewModel startupTab;

        public TabControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

        protected override void Adapt(IRegion region, TabControl regionTarget)
        {
            // Add sort Description:
            var sortDescription = new SortDescription($"{nameof(FrameworkElement.DataContext)}.TabItemIndex", ListSortDirection.Ascending);
            // The property path goes through each item's DataContext, so tabs show in ascending
            // TabItemIndex order whatever order they arrive in.
            regionTarget.Items.SortDescriptions.Add(sortDescription);

            // Subcribe to the Views CollectionChanged event
            region.Views.CollectionChanged += (s, e) =>
            {
                // Only additions are handled; other collection changes leave the TabControl items
                // as they are.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // Add the new element as an item in the items control
                    var itemCollection = regionTarget.Items;
                    foreach (FrameworkElement newItem in e.NewItems)
                    {
                        var tabItemViewModel = newItem.DataContext as ITabItemViewModel;
                        // Views whose DataContext is not an ITabItemViewModel are skipped and
                        // never appear as tabs.
                        if (tabItemViewModel != null)
                        {
                            itemCollection.Add(newItem);
                            // Refresh reapplies the sort so the new tab takes its indexed
                            // position.
                            itemCollection.Refresh();
                            if (tabItemViewModel.IsStartupTab)
                            {
                                if (newItem != startupTab && startupTab != null)
                                {
                                    throw new InvalidOperationException("More than one tab is the startup tab.");
                                }
                                startupTab = tabItemViewModel;
                                regionTarget.SelectedItem = newItem;
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// At most one view is active at a time, which matches the tab control's single selection.
        /// </summary>
        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }
}
