/*
 * Declares creation of a group builder from a content type, a display hint and a segment builder.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IGroupBuilderFactory
    {
        IGroupBuilder CreateGroupBuilder(GroupContentType contentType, string displayHint, ISegmentBuilder segmentBuilder);
    }
}
