/*
 * Declares a builder of basic content for one style id. It appends text, line breaks, pictures and
 * links, and reports whether anything was added.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IBasicParagraphContentBuilder : IParagraphContentBuilder<BasicParagraphContent>
    {
        string StyleId { get; }

        bool HasContent { get; }

        bool LastContentIsLineBreak { get; }

        void AddText(string text);

        void AddLineBreak();

        void AddPicture(string relativeFileName);

        void AddLink(string url);
    }
}
