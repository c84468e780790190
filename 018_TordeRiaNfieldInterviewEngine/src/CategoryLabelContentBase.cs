using System.CodeDom.Compiler;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Category label (question, scale point description, category point description...), can contains any mixture of text, 
    /// images and various other constructs
    /// </summary>
    public abstract class CategoryLabelContentBase : ParagraphContentBase
    {
    }
}
