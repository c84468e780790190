/*
 * Links a label position to contents that must derive from ParagraphContentBase.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;

    public class Label<TContent> where TContent : ParagraphContentBase
    {
        public LabelPosition Position { get; set; }
        public IEnumerable<TContent> Contents { get; set; }
    }
}
