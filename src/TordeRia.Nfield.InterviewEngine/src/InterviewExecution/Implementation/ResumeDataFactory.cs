/*
 * A singleton that hands out IResumeData objects by asking the injected resolver on every call.
 * The lifetime of each returned object follows whatever binding IResumeData has.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using DependencyInjection;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using Helpers;


    [Binding(typeof(IResumeDataFactory), Behavior = BindingBehavior.Singleton)]
    internal class ResumeDataFactory : IResumeDataFactory
    {
        private readonly IDependencyResolver _resolver;

        public ResumeDataFactory(IDependencyResolver resolver)
        {
            Ensure.ArgumentNotNull(resolver, nameof(resolver));

            _resolver = resolver;
        }

        public IResumeData CreateResumeData()
        {
            return _resolver.Resolve<IResumeData>();
        }
    }
}
