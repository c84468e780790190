/*
 * Creates a configured CategoryBuilder through the dependency resolver and registers a default
 * constraint for it with the screen builder.
 */
using System.Globalization;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(ICategoryBuilderFactory), Behavior = BindingBehavior.Factory)]
    internal class CategoryBuilderFactory : ICategoryBuilderFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public CategoryBuilderFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            _dependencyResolver = dependencyResolver;
        }

        public ICategoryBuilder CreateCategoryBuilder(IScreenBuilder screenBuilder, string categoryId, bool isMultiple, bool isNotRandomized, bool isChecked)
        {
			// The concrete type is resolved so that its internal setters can be used.
			CategoryBuilder builder = _dependencyResolver.Resolve<CategoryBuilder>();
            // screenBuilder is stored here and is also used below to add the constraint, so it
            // must not be null.
            builder.ScreenBuilder = screenBuilder;
            builder.CategoryId = categoryId;
            builder.IsExcludedFromRandomization = isNotRandomized;
            builder.IsChecked = isChecked;


            // Add a constraint by default to control whether the relevant category is selectable (MULTIPLE) or not (SINGLE)
            screenBuilder.AddConstraint(builder, ConstraintName.CategoryMultiple, isMultiple.ToString(CultureInfo.InvariantCulture));

            // The returned builder already carries the CategoryMultiple constraint, valued "True"
            // or "False" by the invariant-culture formatting of isMultiple.
            return builder;
        }
    }
}
