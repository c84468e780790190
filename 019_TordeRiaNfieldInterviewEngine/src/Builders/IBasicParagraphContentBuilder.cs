/*
 * Builds basic paragraph content under one style from text, line breaks and pictures, and reports
 * whether it has content and whether its last item is a line break.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IBasicParagraphContentBuilder
        : IParagraphContentBuilder<BasicParagraphContent>, IParagraphContentBuilder
    {
        string StyleId { get; }
        bool HasContent { get; }
        bool LastContentIsLineBreak { get; }
        void AddText(string text);
        void AddLineBreak();
        void AddPicture(string relativeFileName);
    }
}
