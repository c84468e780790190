/*
 * Returns the types found in the assembly at a path.
 */
using System;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IAssemblyTypesLoader
    {
        IEnumerable<Type> GetAssemblyTypes(string assemblyPath);
    }
}
