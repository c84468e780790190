/*
 * Compound block carrying a condition argument.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IIfBlock : ICompoundBlock
    {
        IArgument Condition { get; }
    }
}
