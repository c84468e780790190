/*
 * Data record for one container registration: the registered and resolved types, the binding
 * behaviour, and a constructor with its parameters, which are visible only inside this assembly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    class Registration
    {
        public Type RegisteredType { get; set; }

        public Type TypeToResolve { get; set; }

        public BindingBehavior Behaviour { get; set; }

        internal ConstructorInfo Constructor { get; set; }

        internal IEnumerable<ParameterInfo> Parameters { get; set; }
    }
}
