/*
 * Declares creation of a segment builder from an id, a first-in-block flag and its screen builder.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ISegmentBuilderFactory
    {
        ISegmentBuilder CreateSegmentBuilder(string segmentId, bool isFirst, IScreenBuilder screenBuilder);
    }
}
