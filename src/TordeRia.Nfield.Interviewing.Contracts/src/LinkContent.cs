/*
 * A link within a basic paragraph, naming its target file by relative path.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class LinkContent : BasicParagraphContentValueBase
    {
        public string RelativeFileName { get; set; }
    }
}
