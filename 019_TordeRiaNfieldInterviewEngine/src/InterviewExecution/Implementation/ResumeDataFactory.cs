namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using TordeRia.DependencyInjection;

    /// <summary>
    /// ResumeData factory implementation
    /// </summary>
    [Binding(typeof(IResumeDataFactory), Behavior = BindingBehavior.New)]
    internal class ResumeDataFactory : IResumeDataFactory
    {
        private readonly IDependencyResolver _resolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResumeDataFactory" /> class.
        /// </summary>
        /// <param name="resolver">The resolver.</param>
        public ResumeDataFactory(IDependencyResolver resolver)
        {
            // The resolver is required because every call to CreateResumeData goes through it.
            Ensure.ArgumentNotNull(resolver, "resolver");
            this._resolver = resolver;
        }

        /// <summary>
        /// Creates the resume data.
        /// </summary>
        /// <returns>
        /// ResumeData object
        /// </returns>
        public IResumeData CreateResumeData()
        {
            // Resolving through the container gives the bound IResumeData implementation. Its
            // binding, not this factory, decides which instance is returned.
            return this._resolver.Resolve<IResumeData>();
        }
    }
}
