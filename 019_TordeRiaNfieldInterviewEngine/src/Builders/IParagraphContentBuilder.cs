/*
 * Untyped view of any paragraph content builder, which returns its content as the common base
 * type.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphContentBuilder
    {
        ParagraphContentBase BuildParagraphContent(IRandomizer randomizer);
    }
}
