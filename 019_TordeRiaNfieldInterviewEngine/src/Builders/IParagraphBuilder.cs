/*
 * Builds a Paragraph with an id and a display hint from the content it has collected.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphBuilder : IParagraphContentContainer
    {
        string DisplayHint { get; }
        string ParagraphId { get; }

        Paragraph Build(IRandomizer randomizer);
    }
}
