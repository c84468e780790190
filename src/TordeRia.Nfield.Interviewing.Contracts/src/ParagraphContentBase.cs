/*
 * Base for paragraph contents, giving each one an id, a filter and a reference back to its
 * paragraph.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public abstract class ParagraphContentBase
    {
        public string ParagraphContentId { get; set; }
        public string Filter { get; set; }
        public Paragraph Paragraph { get; set; }
    }
}
