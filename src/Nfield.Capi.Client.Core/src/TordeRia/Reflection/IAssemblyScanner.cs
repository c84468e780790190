/*
 * The contract for scanning an assembly's types for a class attribute, with and without inherited
 * attributes.
 */
using System;
using System.Reflection;

namespace TordeRia.Reflection
{
    public interface IAssemblyScanner
    {
        void ScanAllClassAttributes<TAttribute>(Assembly assemblyToScan, ActionCallback<TAttribute, Type> action)
          where TAttribute : Attribute;

        void ScanAllClassAttributes<TAttribute>(Assembly assemblyToScan, ActionCallback<TAttribute, Type> action, bool allowInherited)
          where TAttribute : Attribute;
    }
}
