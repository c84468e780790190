/*
 * Block with three variable references: a result count, a result and a quota variable.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    using StructuredDocuments;

    internal interface IGetLfqListBlock : IBlock
    {
        IVariableReferenceArgument ResultCount { get; }

        IVariableReferenceArgument Result { get; }

        IVariableReferenceArgument QuotaVariable { get; }
    }
}
