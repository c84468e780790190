/*
 * Plain holder with no logic. It pairs a registered type with the type to resolve, its binding
 * behaviour, and the constructor and parameters kept for building that type.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using TordeRia.DependencyInjection;

    internal class Registration
    {
        public Type RegisteredType { get; set; }
        public Type TypeToResolve { get; set; }
        public BindingBehavior Behaviour { get; set; }

        internal ConstructorInfo Constructor { get; set; }
        internal IEnumerable<ParameterInfo> Parameters { get; set; }
    }
}
