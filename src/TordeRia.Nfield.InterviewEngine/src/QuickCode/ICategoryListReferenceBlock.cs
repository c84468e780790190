/*
 * Compound block carrying a list reference argument and a list filter argument.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ICategoryListReferenceBlock : ICompoundBlock
    {
        IArgument ListReferenceArgument { get; }

        IArgument ListFilterArgument { get; }
    }
}
