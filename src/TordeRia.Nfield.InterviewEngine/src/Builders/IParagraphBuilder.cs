/*
 * Declares a builder of one paragraph with an id and display hint, built into a Paragraph.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphBuilder : IParagraphContentContainer
    {
        string DisplayHint { get; }

        string ParagraphId { get; }

        Paragraph Build();
    }
}
