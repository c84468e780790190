/*
 * Paragraph content made of a style id and a sequence of values, such as text, links, pictures or
 * line breaks.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class BasicParagraphContent : CategoryLabelContentBase
    {
        public string StyleId { get; set; }
        public IEnumerable<BasicParagraphContentValueBase> Value { get; set; }
    }
}
