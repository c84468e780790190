/*
 * Renderer for the end block, which produces nothing itself. Its work is choosing where execution
 * goes next: back to an enclosing repeat, or to the end of the document with a successful end
 * reason.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.End)]
    internal sealed class EndRenderer : BlockRendererBase<IEndBlock>
    {
        protected override Task<bool> RenderAsync(IEndBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IEndBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Inside a repeat, the end block closes only the current repeat iteration and hands
            // control back to the repeat block, and no end reason is set.
            var repeatBlock = block.FindTypedParent<IRepeatBlock>();

            if (repeatBlock != null)
            {
                var position = context.GetExtension<IPosition>();
                // The position's current repeat is cast directly, so it must implement
                // IExecutingRepeat or an InvalidCastException is thrown.
                var currentExecuteRepeat = (IExecutingRepeat)position.CurrentRepeat;
                currentExecuteRepeat.EndRepeat();
                return Task.FromResult((IDocumentElement<IBlock>)repeatBlock);
            }

            context.InterviewEndReason = SystemResponseCode.Successful;
            // The predicate accepts any candidate, so the first IEndOfFileBlock found in the
            // document becomes the next block.
            return Task.FromResult((IDocumentElement<IBlock>)((IDocumentElement<IBlock>)block.Document).FindElement<IEndOfFileBlock>(b => true));
        }
    }
}
