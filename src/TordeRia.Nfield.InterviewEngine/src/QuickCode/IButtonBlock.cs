/*
 * Compound block with a value argument and text, able to create a clone returned as IButtonBlock.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IButtonBlock : ICompoundBlock
    {
        IArgument Value { get; }

        ITextBlockArgument Text { get; }

        IButtonBlock CreateCloneForLanguage();
    }
}
