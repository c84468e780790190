/*
 * A paragraph within a group, holding a display hint, an id and a sequence of content items,
 * linked back to that group.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Paragraph
    {
        public string DisplayHint { get; set; }
        public string ParagraphId { get; set; }
        public IEnumerable<ParagraphContentBase> Contents { get; set; }
        public Group Group { get; set; }
    }
}
