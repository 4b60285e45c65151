// Stand-in for Prism CAL v2 (Microsoft.Practices.Composite.Presentation.Regions): regions declared in XAML with
// cal:RegionManager.RegionName, registered in the region manager found on the host or its ancestors.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Practices.Composite.Regions;

[assembly: XmlnsDefinition("http://www.codeplex.com/CompositeWPF", "Microsoft.Practices.Composite.Presentation.Regions")]

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    public class RegionManager : IRegionManager, IRegionCollection
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(OnRegionManagerChanged));

        /// <summary>Hosts whose region is not created yet because no region manager was found above them.</summary>
        private static readonly List<DependencyObject> pendingHosts = new List<DependencyObject>();

        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

        public IRegionCollection Regions
        {
            get { return this; }
        }

        IRegion IRegionCollection.this[string regionName]
        {
            get { return regions[regionName]; }
        }

        public static void SetRegionName(DependencyObject host, string regionName)
        {
            host.SetValue(RegionNameProperty, regionName);
        }

        public static string GetRegionName(DependencyObject host)
        {
            return (string)host.GetValue(RegionNameProperty);
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager regionManager)
        {
            target.SetValue(RegionManagerProperty, regionManager);
        }

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }

        /// <summary>Creates the region of every pending host that now has a region manager on it or above it.</summary>
        public static void UpdateRegions()
        {
            foreach (DependencyObject host in pendingHosts.ToArray())
            {
                var regionManager = FindRegionManager(host) as RegionManager;
                if (regionManager != null)
                {
                    pendingHosts.Remove(host);
                    regionManager.regions.Add(GetRegionName(host), new Region(regionManager, host));
                }
            }
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                IRegionManager regionManager = GetRegionManager(element);
                if (regionManager != null)
                {
                    return regionManager;
                }
                element = LogicalTreeHelper.GetParent(element) ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
            }
            return null;
        }

        private static void OnRegionNameChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            pendingHosts.Add(host);
            var element = host as FrameworkElement;
            if (element != null)
            {
                element.Loaded += (sender, args) => UpdateRegions();
            }
        }

        private static void OnRegionManagerChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            UpdateRegions();
        }
    }

    internal class ViewsCollection : ObservableCollection<object>, IViewsCollection
    {
    }

    /// <summary>
    /// A ContentControl host shows one active view at a time; an ItemsControl (or ListBox) host shows
    /// every view, all of them active.
    /// </summary>
    internal class Region : IRegion
    {
        private readonly IRegionManager regionManager;
        private readonly ContentControl contentHost;
        private readonly Dictionary<string, object> viewsByName = new Dictionary<string, object>();
        private readonly ViewsCollection views = new ViewsCollection();
        private readonly ViewsCollection activeViews = new ViewsCollection();

        public Region(IRegionManager regionManager, DependencyObject host)
        {
            this.regionManager = regionManager;
            contentHost = host as ContentControl;
            // With a ListBox or other Selector host, Prism's selector adapter keeps ActiveViews in
            // step with the selected item. Here selection is ignored, and every view counts as
            // active.
            var itemsHost = host as ItemsControl;
            if (itemsHost != null)
            {
                itemsHost.ItemsSource = views;
            }
            else if (contentHost == null)
            {
                throw new InvalidOperationException("Region '" + RegionManager.GetRegionName(host) + "' needs a ContentControl or ItemsControl host, not " + host.GetType());
            }
        }

        public IViewsCollection ActiveViews
        {
            get { return contentHost != null ? activeViews : views; }
        }

        public IRegionManager Add(object view, string viewName)
        {
            if (views.Contains(view) || viewsByName.ContainsKey(viewName))
            {
                throw new InvalidOperationException("View '" + viewName + "' is already in the region.");
            }
            viewsByName.Add(viewName, view);
            views.Add(view);
            var element = view as DependencyObject;
            if (element != null)
            {
                RegionManager.SetRegionManager(element, regionManager);
            }
            if (contentHost != null && activeViews.Count == 0)
            {
                Activate(view);
            }
            return regionManager;
        }

        public void Activate(object view)
        {
            CheckContains(view);
            if (contentHost != null && !activeViews.Contains(view))
            {
                activeViews.Clear();
                activeViews.Add(view);
                contentHost.Content = view;
            }
        }

        public void Deactivate(object view)
        {
            CheckContains(view);
            if (contentHost == null)
            {
                throw new InvalidOperationException("Views of an ItemsControl region are always active.");
            }
            if (activeViews.Remove(view))
            {
                contentHost.Content = null;
            }
        }

        public object GetView(string viewName)
        {
            object view;
            return viewsByName.TryGetValue(viewName, out view) ? view : null;
        }

        private void CheckContains(object view)
        {
            if (!views.Contains(view))
            {
                throw new ArgumentException("The view is not in the region.", "view");
            }
        }
    }
}
