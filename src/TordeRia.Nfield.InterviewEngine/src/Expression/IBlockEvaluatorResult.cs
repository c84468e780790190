using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    /// <summary>
    /// Adds a Block property to ExpressionEvaluatorResult. It inherits the base type's 
    /// Shared flag and is null if that flag is true.
    /// </summary>
    internal interface IBlockEvaluatorResult : IExpressionEvaluatorResult
    {
        IBlock Block { get; }

        /// <summary>
        /// Returns a result whose block has been finalized using the factory and context.
        /// </summary>
        IBlockEvaluatorResult FinalizeBlock(BlockRenderers.IDynamicBlockFactory dynamicBlockFactory, IEvaluatorContext context);
    }
}
