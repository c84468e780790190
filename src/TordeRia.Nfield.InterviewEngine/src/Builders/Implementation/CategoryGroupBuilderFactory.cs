/*
 * Creates category group builders for a category list. It obtains each builder from the injected
 * delegate, then assigns the segment builder and the category order that the group's
 * GenerateDisplayOrder passes to the randomizer.
 */
using System;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(ICategoryGroupBuilderFactory), Behavior = BindingBehavior.Singleton)]
    internal class CategoryGroupBuilderFactory : ICategoryGroupBuilderFactory
    {
        private readonly Func<CategoryGroupBuilder> _factory;

        public CategoryGroupBuilderFactory(Func<CategoryGroupBuilder> factory)
        {
            Ensure.ArgumentNotNull(factory, "factory");
            _factory = factory;
        }

        #region ICategoryGroupBuilderFactory Members

        public ICategoryGroupBuilder CreateGroup(ISegmentBuilder segmentBuilder, IOrderedBlock categoryOrder)
        {
            // Each call invokes the delegate, and the delegate resolves its builder from the
            // dependency resolver.
            CategoryGroupBuilder builder = _factory.Invoke();
            builder.SegmentBuilder = segmentBuilder;
            builder.CategoryOrder = categoryOrder;
            return builder;
        }

        #endregion
    }
}
