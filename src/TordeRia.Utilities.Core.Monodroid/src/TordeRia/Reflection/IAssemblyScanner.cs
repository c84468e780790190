using System;
using System.Reflection;

namespace TordeRia.Reflection
{
    /// <summary>
    /// Supports scanning an assembly for certain interesting things
    /// </summary>
    public interface IAssemblyScanner
    {
        /// <summary>
        /// Calls action once for each class in the assembly carrying TAttribute, passing the
        /// attribute and the class type.
        /// </summary>
        void ScanAllClassAttributes<TAttribute>(Assembly assemblyToScan,
            ActionCallback<TAttribute, Type> action)
                where TAttribute : Attribute;

        /// <summary>
        /// Scans an assembly for all attributes that are used for classes
        /// </summary>
        void ScanAllClassAttributes<TAttribute>(Assembly assemblyToScan,
            ActionCallback<TAttribute, Type> action,
            bool allowInherited)
                where TAttribute : Attribute;
    }
}
