/*
 * Creates a segment builder with an id for a given screen builder.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ISegmentBuilderFactory
    {
        ISegmentBuilder CreateSegmentBuilder(string segmentId, IScreenBuilder screenBuilder);
    }
}
