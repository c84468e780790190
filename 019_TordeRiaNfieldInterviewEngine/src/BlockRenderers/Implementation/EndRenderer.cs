/*
 * Handles an end block by ending the current repeat iteration when inside a repeat, or by ending
 * the whole interview otherwise. Render does nothing; the work is done in NextBlock.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinitionAttribute(BlockType.End)]
    internal sealed class EndRenderer : BlockRendererBase<IEndBlock>
    {
        protected override bool Render(IEndBlock block, IExecutionContext context)
        {
            return false;
        }

        protected override IDocumentElement<IBlock> NextBlock(IEndBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Is this inside a repeat?
            IRepeatBlock containingRepeat = block.FindTypedParent<IRepeatBlock>();
            // Inside a repeat, the current repeat iteration is ended and control returns to the
            // repeat block itself, which then decides what follows.
            if (containingRepeat != null)
            {
                var position = context.GetExtension<IPosition>();
                var repeat = (IExecutingRepeat)position.CurrentRepeat;
                // ReSharper disable once PossibleNullReferenceException

                repeat.EndRepeat();

                return containingRepeat;
            }
            
            // Find the end of file
            context.InterviewEndReason = InterviewEndReason.EndOfInterview;
            // Outside any repeat, the end reason is set first, then control jumps to the first
            // end-of-file block in the document.
            return block.Document.FindElement<IEndOfFileBlock>(b => true);
        }
    }
}
