using Nfield.Capi.Client.Core.Interviewing;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Nancy
{
    /// <summary>
    /// Forgets the interview that InterviewRunner registered in the resolver's InterviewWrapper.
    /// </summary>
    [Binding(typeof(ICurrentInterviewManager))]
    internal class CurrentInterviewManager : ICurrentInterviewManager
    {
        private readonly IDependencyResolver _dependencyResolver;

        public CurrentInterviewManager(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        public void RemoveCurrentInterview()
        {
            // A missing wrapper is not an error, because there is then no interview to forget.
            var wrapper = _dependencyResolver.TryResolve<InterviewWrapper>();
            if (wrapper != null)
            {
                // The wrapper stays registered and only its Interview is cleared, so later runs
                // reuse it.
                wrapper.Interview = null;
            }
        }
    }
}
