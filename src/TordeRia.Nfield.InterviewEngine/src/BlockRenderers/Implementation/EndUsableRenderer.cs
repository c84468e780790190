/*
 * Renderer for the end-usable block. It outputs nothing, marks the interview's end reason as
 * Usable, and sends execution straight to the document's first end-of-file block, even when inside
 * a repeat.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.EndUsable)]
    internal sealed class EndUsableRenderer : BlockRendererBase<IEndUsableBlock>
    {
        protected override Task<bool> RenderAsync(IEndUsableBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IEndUsableBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");
            context.InterviewEndReason = SystemResponseCode.Usable;
            return Task.FromResult((IDocumentElement<IBlock>)((IDocumentElement<IBlock>)block.Document).FindElement<IEndOfFileBlock>(b => true));            
        }
    }
}
