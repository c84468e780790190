/*
 * Walks every type in an assembly and, for each attribute of type TAttribute on it, calls the
 * callback with that attribute and the type. The shorter overload passes false, so inherited
 * attributes are ignored unless the three-argument form asks for them. Both arguments are
 * required.
 */
using System;
using System.Reflection;
using TordeRia.DependencyInjection;

namespace TordeRia.Reflection
{
    [Binding(typeof(IAssemblyScanner), Behavior = BindingBehavior.Singleton)]
    public class AssemblyScanner : IAssemblyScanner
    {
        public void ScanAllClassAttributes<TAttribute>(Assembly assemblyToScan, ActionCallback<TAttribute, Type> action)
            where TAttribute : Attribute
        {
            ScanAllClassAttributes(assemblyToScan, action, false);
        }

        public void ScanAllClassAttributes<TAttribute>(Assembly assemblyToScan, ActionCallback<TAttribute, Type> action, bool allowInherited)
            where TAttribute : Attribute
        {
            Ensure.ArgumentNotNull(assemblyToScan, "assemblyToScan");
            Ensure.ArgumentNotNull(action, "action");

            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded, and the scan stops there.
            foreach (Type type in assemblyToScan.GetTypes())
            {
                object[] attributes = type.GetCustomAttributes(typeof(TAttribute), allowInherited);
                if (attributes.Length == 0)
                {
                    continue;
                }

                // The callback runs once per attribute instance, so a type carrying the same
                // attribute twice produces two calls with the same type.
                foreach (TAttribute attribute in attributes)
                {
                    action.Invoke(attribute, type);
                }
            }
        }
    }
}
