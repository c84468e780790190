/*
 * Holds one open answer element, deriving from CategoryLabelContentBase. It carries a display
 * hint, constraints, labels made of BasicParagraphContent, the current Answer, and a rendering
 * directive with key-value rendering options.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;

    public class Open: CategoryLabelContentBase
    {
        public string DisplayHint { get; set; }
        public IEnumerable<Constraint> Constraints { get; set; }
        public IEnumerable<Label<BasicParagraphContent>> Labels { get; set; }

        public Answer Answer { get; set; }

        public string RenderingDirective { get; set; }

        /// <summary>
        /// Key-Value pairs containing informations for Selector and Slider
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> RenderingOptions { get; set; }
    }
}
