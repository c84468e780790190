/*
 * Creates the two kinds of content builder declared here: category list builders for a screen,
 * with list id, display hint and group order, and basic content builders for a style id.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphContentBuilderFactory
    {
        ICategoryListBuilder CreateCategoryListBuilder(IScreenBuilder screenBuilder, string listId,
                                                       string displayHint, Order groupOrder);

        IBasicParagraphContentBuilder CreateBasicParagraphContentBuilder(string styleId);
    }
}
