/*
 * Declares creation of the two content builder kinds. A category list builder takes a segment
 * builder, list id, display hint, group order and answer order. A basic builder takes only a style
 * id.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphContentBuilderFactory
    {
        ICategoryListBuilder CreateCategoryListBuilder(ISegmentBuilder segmentBuilder, string listId, string displayHint, IOrderedBlock groupOrder, string answerOrder);

        IBasicParagraphContentBuilder CreateBasicParagraphContentBuilder(string styleId);
    }
}
