/*
 * Creates the two kinds of paragraph content builder. It takes an instance from the dependency
 * resolver and then sets the caller's values through property setters. The factory is bound as a
 * singleton and stores only the resolver, so one call leaves nothing behind for the next. Whether
 * each Resolve returns a new instance depends on how the builder types are bound.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(IParagraphContentBuilderFactory), Behavior = BindingBehavior.Singleton)]
    internal class ParagraphContentBuilderFactory : IParagraphContentBuilderFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public ParagraphContentBuilderFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        public ICategoryListBuilder CreateCategoryListBuilder(ISegmentBuilder segmentBuilder, string listId, string displayHint, IOrderedBlock groupOrder, string answerOrder)
        {
            // The builder is resolved first and configured second, so the resolver only fills in
            // its constructor dependencies. The list id, display hint, group order, segment
            // builder and answer order are all assigned through setters before the builder is
            // returned.
            var categoryListContentBuilder = _dependencyResolver.Resolve<CategoryListBuilder>();
            categoryListContentBuilder.ListId = listId;
            categoryListContentBuilder.DisplayHint = displayHint;
            categoryListContentBuilder.GroupOrder = groupOrder;
            categoryListContentBuilder.SegmentBuilder = segmentBuilder;
            categoryListContentBuilder.AnswerOrder = answerOrder;
            return categoryListContentBuilder;
        }

        public IBasicParagraphContentBuilder CreateBasicParagraphContentBuilder(string styleId)
        {
            // StyleId is the only value this factory sets on a basic paragraph builder.
            var basicParagraphContentBuilder = _dependencyResolver.Resolve<BasicParagraphContentBuilder>();
            basicParagraphContentBuilder.StyleId = styleId;
            return basicParagraphContentBuilder;
        }
    }
}
