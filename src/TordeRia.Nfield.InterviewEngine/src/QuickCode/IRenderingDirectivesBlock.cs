/*
 * Compound block carrying a template as a text block argument.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IRenderingDirectivesBlock : ICompoundBlock
    {
        ITextBlockArgument Template { get; }
    }
}
