/*
 * Typed content builder; it is covariant in TContent, so a builder of a derived content also
 * counts as a builder of its base content.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphContentBuilder<out TContent> : IParagraphContentBuilder where TContent : ParagraphContentBase
    {
        new TContent Build(IRandomizer randomizer);
    }
}
