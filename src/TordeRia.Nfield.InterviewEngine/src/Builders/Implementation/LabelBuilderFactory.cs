/*
 * Creates label builders for any content type by resolving LabelBuilder<TContent> from the
 * dependency resolver on each call, then setting the position that the built label will carry.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(ILabelBuilderFactory), Behavior = BindingBehavior.Singleton)]
    internal class LabelBuilderFactory : ILabelBuilderFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public LabelBuilderFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        #region ILabelBuilderFactory Members

        public ILabelBuilder<TContent> CreateLabelBuilder<TContent>(LabelPosition position) where TContent : ParagraphContentBase
        {
            // Resolves the concrete generic type, so Position can be set through its internal
            // setter.
            var builder = _dependencyResolver.Resolve<LabelBuilder<TContent>>();
            builder.Position = position;
            
            return builder;
        }

        #endregion
    }
}
