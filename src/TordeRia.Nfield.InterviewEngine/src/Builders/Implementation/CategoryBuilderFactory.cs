/*
 * Creates a category builder from the injected delegate, copies the id and flags onto it, and
 * registers an Exclusive constraint for the new category with its segment builder.
 */
using System;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(ICategoryBuilderFactory), Behavior = BindingBehavior.Singleton)]
    internal class CategoryBuilderFactory : ICategoryBuilderFactory
    {
        private readonly Func<CategoryBuilder> _factory;

        public CategoryBuilderFactory(Func<CategoryBuilder> factory)
        {
            Ensure.ArgumentNotNull(factory, "factory");

            _factory = factory;
        }

        public ICategoryBuilder CreateCategoryBuilder(ISegmentBuilder segmentBuilder, string categoryId,
            bool isMultiple, bool isNotRandomized, bool isChecked, bool isOpen)
        {
            var builder = _factory();
            builder.SegmentBuilder = segmentBuilder;
            builder.CategoryId = categoryId;
            builder.IsExcludedFromRandomization = isNotRandomized;
            builder.IsChecked = isChecked;
            builder.IsOpen = isOpen;
            // bool.ToString yields "True" or "False", so a single-choice category (isMultiple
            // false) gets Exclusive "True" and a multiple-choice one gets "False".
            segmentBuilder.AddConstraint(builder, ConstraintName.Exclusive, (!isMultiple).ToString());
            return builder;
        }
    }
}
