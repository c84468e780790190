using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Paragraph content without CategoryLabel content
    /// </summary>
    public class BasicParagraphContent : CategoryLabelContentBase
    {
        /// <summary>
        /// Visual style to be applied for the content e.g. Default, Question, Agent etc.
        /// </summary>
        public string StyleId { get; set; }

        /// <summary>
        /// THe content of the paragraph
        /// </summary>
        public IEnumerable<BasicParagraphContentValueBase> Value { get; set; }
    }
}
