using System.CodeDom.Compiler;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Abstract base class for items that can be part of a Paragraph.
    /// </summary>
    public abstract class ParagraphContentBase
    {
        /// <summary>
        /// Unique id for an instance of a label that is used in a ParagraphContext.
        /// </summary>
        public string ParagraphContentId { get; set; }
    }
}
