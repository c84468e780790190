using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    /// <summary>
    /// Covariant in TContent, so a label builder of a derived content type can be used where a base
    /// one is expected.
    /// </summary>
    internal interface ILabelBuilder<out TContent> : IParagraphContentContainer where TContent : ParagraphContentBase
    {
        LabelPosition Position { get; }
        Label<TContent> Build(IRandomizer randomizer);
    }
}
