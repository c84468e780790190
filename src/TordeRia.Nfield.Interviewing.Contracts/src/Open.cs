/*
 * Open-answer content that can label a category, with its own display hint, constraints,
 * basic-paragraph labels, answer, rendering directive and key-value options.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Open : CategoryLabelContentBase
    {
        public string DisplayHint { get; set; }
        public IEnumerable<Constraint> Constraints { get; set; }
        public IEnumerable<Label<BasicParagraphContent>> Labels { get; set; }
        public Answer Answer { get; set; }
        public string RenderingDirective { get; set; }
        public IEnumerable<KeyValuePair<string, string>> RenderingOptions { get; set; }
    }
}
