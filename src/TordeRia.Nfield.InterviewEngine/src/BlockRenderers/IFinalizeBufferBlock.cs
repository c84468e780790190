/*
 * Declares one method that turns a buffer block into a final block, using an evaluator context and
 * a dynamic block factory.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IFinalizeBufferBlock
    {
        IBlock GetFinalizedBufferValue(IBufferBlock block, IEvaluatorContext context, IDynamicBlockFactory dynamicBlockFactory);
    }
}
