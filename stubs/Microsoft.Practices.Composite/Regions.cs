// Stand-in for Prism CAL v2 (Microsoft.Practices.Composite.Regions): the region contracts the program calls.
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    public interface IRegionCollection
    {
        /// <summary>Throws KeyNotFoundException for a region that was not created.</summary>
        IRegion this[string regionName] { get; }
    }

    public interface IViewsCollection : IEnumerable<object>
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        IViewsCollection ActiveViews { get; }

        IRegionManager Add(object view, string viewName);

        void Activate(object view);

        void Deactivate(object view);

        object GetView(string viewName);
    }
}
