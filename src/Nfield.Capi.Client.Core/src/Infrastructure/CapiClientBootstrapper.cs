/*
 * Sets up dependency injection for the client. It initializes the container with a registration
 * callback, then loads bindings from a fixed list of assemblies, using a flag object resolved from
 * the container to decide whether that step still has to run. The disposable returned by the
 * container's initialization is handed back to the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    public class CapiClientBootstrapper
    {
        public IDisposable Bootstrap()
        {
            // Uses the resolver provider's own implementation setter as the registration callback.
            return this.Bootstrap(DependencyResolverProvider.SetImplementationProvider);
        }

        public IDisposable Bootstrap(Action<FuncCallback<IDependencyResolver>> registerMethod)
        {
            var result = SimpleIocContainer.Initialize(registerMethod);
            var dependencyResolver = DependencyResolverProvider.Current;

            var bootstrapperInitialization = dependencyResolver.Resolve<BootstrapperInitialization>();
            if (!bootstrapperInitialization.HasBeenBootstrapped)
            {
                // ToArray runs every Assembly.Load before any binding is added, so a missing
                // assembly throws here and nothing from the list gets bound. The flag instance is
                // bound only after this step succeeds.
                dependencyResolver.AddBindings(this.CreateBindingsToLoad().ToArray());
                dependencyResolver.AddBindings(
                    new ReplaceInstanceBinder<BootstrapperInitialization>(new BootstrapperInitialization { HasBeenBootstrapped = true }));
            }

            return result;
        }

        /// <summary>
        /// Virtual so a subclass can change which assemblies are scanned for bindings.
        /// </summary>
        protected virtual IEnumerable<IBindingProvider> CreateBindingsToLoad()
        {
            yield return new AssemblyBinder(Assembly.Load("TordeRia.Utilities.Core.Monodroid"));
            yield return new AssemblyBinder(Assembly.Load("TordeRia.Utilities.Extensions.Monodroid"));
            yield return new AssemblyBinder(Assembly.Load("TordeRia.Nfield.Core.Shared"));
            yield return new AssemblyBinder(Assembly.Load("TordeRia.Nfield.TemplateHelpers.Android"));

            yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core"));
            yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Forms.Core"));

            yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.DataAccess"));
            yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.MasterDatabase"));
            yield return new AssemblyBinder(Assembly.Load("Nfield.Capi.Client.Core.DomainDatabase"));
        }

        private class BootstrapperInitialization
        {
            public bool HasBeenBootstrapped { get; set; }
        }
    }
}
