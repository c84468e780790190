/*
 * Lets callers build any paragraph content without knowing its type: BuildParagraphContent
 * forwards to the typed Build and returns the result as a ParagraphContentBase.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal abstract class ParagraphContentBaseBuilderBase<TContent> : IParagraphContentBuilder<TContent> where TContent : ParagraphContentBase
    {
        public abstract TContent Build(IRandomizer randomize);

        public ParagraphContentBase BuildParagraphContent(IRandomizer randomizer)
        {
            return Build(randomizer);
        }
    }
}
