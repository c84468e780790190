/*
 * Compound block that is also an input constraint, carrying directive text.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IRenderingDirectiveBlock : ICompoundBlock, IInputItemConstraint
    {
        ITextBlockArgument Directive { get; }
    }
}
