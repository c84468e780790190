/*
 * Loads an assembly from the raw file bytes and caches its types by path string, so repeat calls
 * for the same path reuse the first result. The singleton binding shares that cache across the
 * container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof (IAssemblyTypesLoader), Behavior = BindingBehavior.Singleton)]
    public class AssemblyTypesLoader : IAssemblyTypesLoader
    {
        private readonly Dictionary<string, Type[]> _loadedAssemblies = new Dictionary<string, Type[]>();
        
        public IEnumerable<Type> GetAssemblyTypes(string assemblyPath)
        {
            if (!_loadedAssemblies.ContainsKey(assemblyPath))
            {
                // Paths are matched as exact strings, so two different spellings of one file load
                // it twice.
                _loadedAssemblies.Add(assemblyPath, Assembly.Load(File.ReadAllBytes(assemblyPath)).GetTypes());
            }

            return _loadedAssemblies[assemblyPath];
        }
    }
}
