/*
 * A paragraph content type that carries a single string Value.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public class TextContent : BasicParagraphContentValueBase
    {
        public string Value { get; set; }
    }
}
