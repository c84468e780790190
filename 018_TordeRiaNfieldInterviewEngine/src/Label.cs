using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// This object represents the text or visual label for a question, category, or open component.
    /// Some question or category types will have multiple labels which are specified by an Position enum value.
    /// Example: PositionLabel is "Before"
    /// </summary>
    /// <typeparam name="TContent">Content type of the paragraph.</typeparam>
    public class Label<TContent> where TContent : ParagraphContentBase
    {
        /// <summary>
        /// Identifies the position of the label.
        /// </summary>
        public LabelPosition Position {get; set;}

        /// <summary>
        /// Example:
        /// Container: p 
        /// Item: {item}
        /// Container: i 
        /// Item: {item}
        /// </summary>
        public IEnumerable<TContent> Contents { get; set; }
    }
}
