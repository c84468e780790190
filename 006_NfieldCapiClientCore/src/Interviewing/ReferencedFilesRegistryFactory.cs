namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.Interviewing.Extensions;

    /// <summary>
    /// The reference registry factory.
    /// </summary>
    [Binding(typeof(IReferencedFilesRegistryFactory), Behavior = BindingBehavior.Singleton)]
    internal sealed class ReferencedFilesRegistryFactory : IReferencedFilesRegistryFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferencedFilesRegistryFactory" /> class.
        /// </summary>
        /// <param name="dependencyResolver">The dependency resolver.</param>
        /// <exception cref="System.ArgumentNullException">
        /// if <paramref name="dependencyResolver" /> is <code>null</code>.
        /// </exception>
        public ReferencedFilesRegistryFactory(IDependencyResolver dependencyResolver)
        {
            TordeRia.Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            this._dependencyResolver = dependencyResolver;
        }

        /// <summary>
        /// Creates the reference file registry.
        /// </summary>
        public void CreateReferencedFileRegistry()
        {
            // A fresh registry is resolved on each call, so references registered for the previous
            // page are dropped.
            var referencedFileRegistry = this._dependencyResolver.Resolve<ReferencedFilesRegistry>();
            // Current and Renderer always point to the same instance, which makes registering and
            // rendering act on one shared set of lists. Both properties stay null until this
            // method has been called once.
            this.Current = referencedFileRegistry;
            this.Renderer = referencedFileRegistry;
        }

        /// <summary>
        /// Gets the renderer.
        /// </summary>
        /// <value>
        /// The <see cref="IReferencedFileLinksRenderer"/> instance.
        /// </value>
        public IReferencedFileLinksRenderer Renderer { get; private set; }

        /// <summary>
        /// Gets the reference files registry.
        /// </summary>
        /// <value>
        /// The <see cref="IReferencedFilesRegistry"/> instance.
        /// </value>
        public IReferencedFilesRegistry Current { get; private set; }
    }
}
