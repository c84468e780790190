using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    // The block and argument interfaces that the engine's blocks implement and its renderers use,
    // each with the members its callers use.

    internal interface IInitBlock : ICompoundBlock
    {
    }

    internal interface IBlockBlock : ICompoundBlock
    {
    }

    internal interface IMergeBlock : ICompoundBlock
    {
    }

    public interface IReturnBlock : IBlock
    {
    }

    /// <summary>
    /// These marker interfaces have no members, so blocks of these kinds are told apart only by
    /// type.
    /// </summary>
    public interface IEndBlock : IBlock
    {
    }

    public interface IEndUsableBlock : IBlock
    {
    }

    public interface IEndOfFileBlock : IBlock
    {
    }

    public interface ICallInitBlock : IBlock
    {
    }

    public interface IDummyBlock : IBlock
    {
    }

    internal interface ICopyBlock : ICopyBlockBase
    {
    }

    public interface IUseButtonsBlock : ICompoundBlock
    {
        IField Field { get; }
        IArgument ListReferenceArgument { get; }
        IUseButtonsBlock CreateCloneForLanguage();
    }

    public interface IVariableBlock : IBlock
    {
        ITextArgument Variable { get; }
    }

    public interface IRequestBlock : ICompoundBlock
    {
        IVariableReferenceArgument Result { get; }
        IVariableReferenceArgument Response { get; }
        ITextBlockArgument RequestName { get; }
    }

    public interface ITableBlock : IBlock
    {
        ITextBlockArgument NameAndDescription { get; }
    }

    public interface ISplitStringBlock : ICompoundBlock
    {
        /// <summary>
        /// Both outputs are variable references, while the string and the delimiter may be any kind
        /// of argument.
        /// </summary>
        IVariableReferenceArgument ResultCount { get; }
        IVariableReferenceArgument Result { get; }
        IArgument StringToSplit { get; }
        IArgument Delimiter { get; }
    }

    public interface IShowDocumentBlock : ICompoundBlock
    {
        ITextBlockArgument RelativeFileNameArgument { get; }
    }

    internal interface ISortBlock : IBlock
    {
        Implementation.SortArguments Arguments { get; }
    }

    public interface ITransposeTypeArgument : IArgument
    {
        TransposeType TransposeType { get; }
    }
}

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    /// <summary>
    /// This interface lives in the Implementation namespace, so other code names it as
    /// Implementation.IPageBlock.
    /// </summary>
    internal interface IPageBlock : ICompoundBlock
    {
        bool TryGetId(out string id);
        bool IsTranslation();
    }
}
