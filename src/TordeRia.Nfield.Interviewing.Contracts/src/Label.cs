/*
 * A label at a given position, holding content items of the paragraph-content type chosen by
 * TContent.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Label<TContent> where TContent : ParagraphContentBase
    {
        public IEnumerable<TContent> Contents { get; set; }
        public LabelPosition Position { get; set; }
    }
}
