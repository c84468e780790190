/*
 * Paragraph content presenting category groups as a list, with a display hint, constraints,
 * rendering directive and options, and an answer order setting.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class CategoryList : ParagraphContentBase
    {
        public string DisplayHint { get; set; }
        public IEnumerable<CategoryGroup> Groups { get; set; }
        public IEnumerable<Constraint> Constraints { get; set; }
        public string RenderingDirective { get; set; }
        public IEnumerable<KeyValuePair<string, string>> RenderingOptions { get; set; }
        public string AnswerOrder { get; set; }
    }
}
