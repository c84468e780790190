/*
 * Returns an assembly's types even when some fail to load, falling back to whichever types did
 * load when GetTypes throws ReflectionTypeLoadException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Nfield.Capi.Client.Core.Extensions
{
    public static class AssemblyExtensions
    {
        public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types holds null for each type that failed to load, so nulls are filtered out.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
