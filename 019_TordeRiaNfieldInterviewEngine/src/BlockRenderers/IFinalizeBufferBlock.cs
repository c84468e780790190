/*
 * Turns a buffer block into its final block value in an evaluator context, creating blocks through
 * the given factory.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IFinalizeBufferBlock
    {
        IBlock GetFinalizedBufferValue(IBufferBlock block, IEvaluatorContext context, IDynamicBlockFactory dynamicBlockFactory );
    }
}
