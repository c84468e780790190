using System;

namespace TordeRia.Nfield.InterviewEngine.DependencyInjection
{
    /// <summary>Attribute used to mark a class as one that should be injected. TypeToBind will be used as the key when binding a class and its Dependencies</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class BindingAttribute : Attribute
    {
        /// <summary>
        /// Bindings are transient unless Behavior is set; AllowMultipleBindings puts the class in a
        /// collection registration for TypeToBind.
        /// </summary>
        public BindingAttribute(Type typeToBind)
        {
            TypeToBind = typeToBind;
            Behavior = BindingBehavior.Transient;
        }

        public Type TypeToBind { get; set; }

        public BindingBehavior Behavior { get; set; }

        public bool AllowMultipleBindings { get; set; }
    }
}
