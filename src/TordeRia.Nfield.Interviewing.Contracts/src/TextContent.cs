/*
 * A text value within a basic paragraph, stored as a string.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class TextContent : BasicParagraphContentValueBase
    {
        public string Value { get; set; }
    }
}
