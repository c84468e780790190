/*
 * Finds each type in the assembly that contains ClassScanner and carries the given attribute
 * directly. It calls the action once per attribute instance, passing that type.
 */
using System;
using System.Reflection;

using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.Reflection
{
    [Binding(typeof (IClassScanner), Behavior = BindingBehavior.Singleton)]
    internal class ClassScanner : IClassScanner
    {
        public void ScanAllClassAttributes<TAttribute>(Action<TAttribute, Type> action) where TAttribute : Attribute
        {
            Ensure.ArgumentNotNull(action, "action");

            var classTypes = GetType().Assembly.GetTypes();
            foreach (var type in classTypes)
            {
                // Passing false ignores attributes inherited from base classes, so a subclass of a
                // marked class is not reported unless it is marked itself.
                var attributes = type.GetCustomAttributes<TAttribute>(false);
                foreach (var attribute in attributes)
                {
                    var copy = attribute;
                    action(copy, type);
                }
            }
        }
    }
}
