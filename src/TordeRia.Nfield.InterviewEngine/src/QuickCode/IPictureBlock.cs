/*
 * Compound block with a relative file name given as an argument.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{

    internal interface IPictureBlock : ICompoundBlock
    {
        IArgument RelativeFileNameArgument { get; }
    }
}
