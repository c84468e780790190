/*
 * Creates paragraph content builders through the dependency resolver. CreateCategoryListBuilder
 * sets the list id, display hint, group order and screen builder.
 * CreateBasicParagraphContentBuilder sets only the style id.
 */
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(IParagraphContentBuilderFactory), Behavior = BindingBehavior.Transient)]
    internal class ParagraphContentBuilderFactory : IParagraphContentBuilderFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public ParagraphContentBuilderFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        /// <summary>
        /// The screen builder must be supplied, because CategoryListBuilder.AddGroup reads its
        /// current segment builder.
        /// </summary>
        public ICategoryListBuilder CreateCategoryListBuilder(IScreenBuilder screenBuilder, string listId, string displayHint, Order groupOrder)
        {
            var result = _dependencyResolver.Resolve<CategoryListBuilder>();
            result.ListId = listId;
            result.DisplayHint = displayHint;
            result.GroupOrder = groupOrder;
            result.ScreenBuilder = screenBuilder;
            return result;
        }

        public IBasicParagraphContentBuilder CreateBasicParagraphContentBuilder(string styleId)
        {
            var result = _dependencyResolver.Resolve<BasicParagraphContentBuilder>();
            result.StyleId = styleId;
            return result;
        }
    }
}
