/*
 * Creates a CategoryGroupBuilder through the dependency resolver and sets its screen builder and
 * category order, which its categories and the order of its built categories depend on.
 */
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
	[Binding(typeof(ICategoryGroupBuilderFactory), Behavior = BindingBehavior.Factory)]
	internal class CategoryGroupBuilderFactory : ICategoryGroupBuilderFactory
	{
		private readonly IDependencyResolver _dependencyResolver;

		public CategoryGroupBuilderFactory(IDependencyResolver dependencyResolver)
		{
			Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

			_dependencyResolver = dependencyResolver;
		}

		public ICategoryGroupBuilder CreateGroup(IScreenBuilder screenBuilder, Order categoryOrder)
		{
			// The concrete type is resolved so that the internal setters below are reachable.
			var builder = _dependencyResolver.Resolve<CategoryGroupBuilder>();

			builder.ScreenBuilder = screenBuilder;
			builder.CategoryOrder = categoryOrder;

			return builder;
		}
	}
}
