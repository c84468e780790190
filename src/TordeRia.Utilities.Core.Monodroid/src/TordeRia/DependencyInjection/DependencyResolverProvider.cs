using System;

namespace TordeRia.DependencyInjection
{
    /// <summary>
    /// The process-wide way to the dependency resolver: the container's initializer hands in a
    /// callback, and Current asks it on every read.
    /// </summary>
    public static class DependencyResolverProvider
    {
        private static FuncCallback<IDependencyResolver> _implementationProvider;

        public static void SetImplementationProvider(FuncCallback<IDependencyResolver> implementationProvider)
        {
            _implementationProvider = implementationProvider;
        }

        /// <summary>
        /// Throws InvalidOperationException before a container has been initialized.
        /// </summary>
        public static IDependencyResolver Current
        {
            get
            {
                if (_implementationProvider == null)
                {
                    throw new InvalidOperationException("No dependency resolver has been initialized.");
                }
                return _implementationProvider.Invoke();
            }
        }

        /// <summary>
        /// The resolver for code that runs beside the main one (the local web server); it is the
        /// same container.
        /// </summary>
        public static IDependencyResolver Aux
        {
            get { return Current; }
        }
    }
}
