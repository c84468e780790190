/*
 * Declares a label builder at a position, holding paragraph content and built into a Label of that
 * content type.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ILabelBuilder<TContent> : IParagraphContentContainer where TContent : ParagraphContentBase
    {
        LabelPosition Position { get; }

        Label<TContent> Build();
    }
}
