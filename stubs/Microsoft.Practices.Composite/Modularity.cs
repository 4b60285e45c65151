// Stand-in for Prism CAL v2 (Microsoft.Practices.Composite.Modularity): modules listed in code, initialised in catalog order.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public interface IModuleCatalog
    {
        IEnumerable<Type> ModuleTypes { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> moduleTypes = new List<Type>();

        public IEnumerable<Type> ModuleTypes
        {
            get { return moduleTypes; }
        }

        public ModuleCatalog AddModule(Type moduleType)
        {
            moduleTypes.Add(moduleType);
            return this;
        }
    }
}
