/*
 * Creates interviews by resolving IInterview from the dependency resolver on each call. Whether
 * each call gets a new instance depends on that binding. The constructor rejects a null resolver.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    using Helpers;
    using DependencyInjection;

    [Binding(typeof(IInterviewFactory), Behavior = BindingBehavior.Singleton)]
    internal class InterviewFactory : IInterviewFactory
    {
        private readonly IDependencyResolver _resolver;

        public InterviewFactory(IDependencyResolver resolver)
        {
            Ensure.ArgumentNotNull(resolver, "resolver");

            _resolver = resolver;
        }

        public IInterview CreateInterview()
        {
            return _resolver.Resolve<IInterview>();
        }
    }
}
