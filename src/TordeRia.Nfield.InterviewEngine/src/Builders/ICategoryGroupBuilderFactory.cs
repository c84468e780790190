/*
 * Declares creation of a category group builder from a segment builder and a category ordering
 * block.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryGroupBuilderFactory
    {
        ICategoryGroupBuilder CreateGroup(ISegmentBuilder segmentBuilder, IOrderedBlock categoryOrder);
    }
}
