/*
 * Compound block with a text block argument as its value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    using TordeRia.Nfield.StructuredDocuments;

    internal interface ILabelBlock : ICompoundBlock
    {
        ITextBlockArgument Value { get; }
    }
}
