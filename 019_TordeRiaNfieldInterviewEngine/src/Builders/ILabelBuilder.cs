using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    /// <summary>
    /// Invariant in TContent, because Build returns a label of exactly that content type.
    /// </summary>
    internal interface ILabelBuilder<TContent> : IParagraphContentContainer where TContent : ParagraphContentBase
    {
        LabelPosition Position { get; }
        Label<TContent> Build(IRandomizer randomizer);
    }
}
