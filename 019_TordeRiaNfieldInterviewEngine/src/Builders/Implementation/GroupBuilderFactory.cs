/*
 * Creates GroupBuilder instances through the dependency resolver, so their paragraph builder
 * factory is injected, then sets content type, display hint and screen builder on each.
 */
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    /// <summary>
    /// Registered as a transient binding for IGroupBuilderFactory.
    /// </summary>
    [Binding(typeof(IGroupBuilderFactory), Behavior = BindingBehavior.Transient)]
    internal class GroupBuilderFactory : IGroupBuilderFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public GroupBuilderFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        public IGroupBuilder CreateGroupBuilder(GroupContentType contentType, string displayHint,
                                                   IScreenBuilder screenBuilder)
        {
            var result = _dependencyResolver.Resolve<GroupBuilder>();
            result.ContentType = contentType;
            result.DisplayHint = displayHint;
            result.ScreenBuilder = screenBuilder;
            return result;
        }
    }
}
