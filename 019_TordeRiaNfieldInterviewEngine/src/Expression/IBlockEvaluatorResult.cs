/*
 * An expression result that carries a block and can be finalized into another block result with
 * the dynamic block factory and an evaluator context.
 */
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    internal interface IBlockEvaluatorResult : IExpressionEvaluatorResult
    {
        IBlock Block { get; }
        IBlockEvaluatorResult FinalizeBlock(IDynamicBlockFactory dynamicBlockFactory, IEvaluatorContext context);
    }
}
