/*
 * Ends the interview as unusable. Render does nothing, and NextBlock records the reason and skips
 * straight to the end-of-file block.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinitionAttribute(BlockType.EndUsable)]
    internal sealed class EndUsableRenderer : BlockRendererBase<IEndUsableBlock>
    {
        protected override bool Render(IEndUsableBlock block, IExecutionContext context)
        {
            return false;
        }

        protected override IDocumentElement<IBlock> NextBlock(IEndUsableBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            context.InterviewEndReason = InterviewEndReason.UnusableInterview; // not usable
            // The always-true predicate selects the first end-of-file block in the document.
            return block.Document.FindElement<IEndOfFileBlock>(b => true);
        }
    }
}
