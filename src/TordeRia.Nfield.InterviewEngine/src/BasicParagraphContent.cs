using System.Collections.Generic;
using JetBrains.Annotations;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// A styled paragraph label whose content is a sequence of value parts.
    /// </summary>
    public class BasicParagraphContent : CategoryLabelContentBase  
    {
        /// <summary>
        /// Name of paragraph style.
        /// </summary>
        public string StyleId { get; set; }

        /// <summary>
        /// Content of the paragraph.
        /// </summary>
        public IEnumerable<BasicParagraphContentValueBase> Value { get; set; } 
    }
}
