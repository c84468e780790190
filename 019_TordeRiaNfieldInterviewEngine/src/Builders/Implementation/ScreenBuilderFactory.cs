/*
 * Creates a ScreenBuilder through the dependency resolver, so its segment builder factory is
 * injected, and sets its screen id. The builder still has to be attached to an ExecutionContext
 * before Build can run.
 */
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(IScreenBuilderFactory), Behavior = BindingBehavior.Transient)]
    internal class ScreenBuilderFactory : IScreenBuilderFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public ScreenBuilderFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        public IScreenBuilder CreateScreenBuilder(string screenId)
        {
            var result = _dependencyResolver.Resolve<ScreenBuilder>();
            result.ScreenId = screenId;
            return result;
        }
    }
}
