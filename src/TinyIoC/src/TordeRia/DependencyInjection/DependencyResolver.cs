/*
 * Installs a TinyIoC-backed resolver behind DependencyResolverProvider, guarded by a static flag.
 * Initialize creates the wrapper, whose constructor registers the resolver with the provider and
 * then adds a binding for IDependencyResolver built from the provider's current value. Disposing
 * releases the resolver and clears the flag so Initialize may run again.
 */
namespace TordeRia.DependencyInjection
{
    using System;

    using global::TinyIoC.TordeRia;

    /// <summary>
    /// Initializes TinyIoC as the dependency resolver
    /// </summary>
    public sealed class DependencyResolver : DisposableObject
    {
        private readonly IDependencyResolver _resolver;

        internal static bool Initialized;

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Reliability", 
            "CA2000:Dispose objects before losing scope", 
            Justification = "FxCop is unable to detect the proper disposal of the NinjectDependencyResolver")]
        public static IDisposable Initialize()
        {
            if (Initialized)
            {
                throw new InvalidOperationException("Do not call Initialize more than once");
            }
            try
            {
                return new DependencyResolver(new TinyIocDependencyResolver());
            }
            finally
            {
                // Set in finally, so even if construction throws, later calls still fail until
                // Dispose clears the flag.
                Initialized = true;
            }
        }

        private DependencyResolver(IDependencyResolver resolver)
        {
            _resolver = resolver;

            // The lambda captures this wrapper, so the provider keeps returning _resolver until
            // another callback replaces it.
            DependencyResolverProvider.SetImplementationProvider(new FuncCallback<IDependencyResolver>(() => _resolver));

            _resolver.AddBindings(
                new InstanceBinder<IDependencyResolver>(DependencyResolverProvider.Current));
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                (_resolver as IDisposable)?.Dispose();
            }
            // Cleared whether or not disposing is true.
            Initialized = false;

            base.Dispose(disposing);
        }
    }
}
