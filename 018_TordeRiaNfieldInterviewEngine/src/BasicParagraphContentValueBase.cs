using System.CodeDom.Compiler;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Abstract base class for items that can be part of a BasicParagraphContent (ItemChoicesContext) and LabelContext (LabelBase) instances.
    /// </summary>
    public abstract class BasicParagraphContentValueBase
    {
    }
}
