/*
 * Holds a paragraph's display hint, its id and its mixed content items.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;

    public class Paragraph
    {
        public string DisplayHint { get; set; }
        public string ParagraphId { get; set; }
        public IEnumerable<ParagraphContentBase> Contents { get; set; }
    }
}
