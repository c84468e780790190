/*
 * Handles a return from a subroutine by drawing nothing and choosing the next block. It climbs the
 * parent chain and closes each enclosing repeat it passes. When it reaches the enclosing
 * subroutine, it jumps to that subroutine's ReturnTo element. Each state change is added to the
 * position's change history before the executing block is deactivated, and the position's current
 * repeat follows the repeats as they close.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.ReturnFromSubroutine)]
    internal class ReturnBlockRenderer : BlockRendererBase<IReturnBlock>
    {
        private readonly IChangeFactory _changeFactory;

        public ReturnBlockRenderer(IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");

            _changeFactory = changeFactory;
        }

        /// <summary>
        /// Nothing is rendered for a return; its whole effect happens in NextBlockAsync.
        /// </summary>
        protected override Task<bool> RenderAsync(IReturnBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IReturnBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            IBlock nextBlock = block;
            // The assignment inside the condition moves one level up on each pass. If no
            // subroutine ancestor is found, the loop ends on the topmost block, or on null when a
            // parent has no element, and that value is returned.
            while (nextBlock.Parent != null && (nextBlock = nextBlock.Parent.Element) != null)
            {
                if (nextBlock.BlockType == BlockType.Repeat)
                {
                    // Repeats between the return and its subroutine are closed from the innermost
                    // outward.
                    TerminateRepeat(nextBlock, context);
                }
                else if (nextBlock.BlockType == BlockType.Subroutine)
                {
                    var position = context.GetExtension<IPosition>();
                    var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
                    var executingBlock = executingBlockContainer.GetExecutingBlock(nextBlock.ExecutionId);
                    var executingSubroutine = executingBlock as IExecutingSubroutine;
                    // The deactivation is recorded and LetReturnContinue is set before Deactivate
                    // is called. The subroutine's ReturnTo element, not the subroutine itself,
                    // becomes the next block.
                    position.Current.ChangeHistory.Add(_changeFactory.CreateSubroutineDeactivateChange(executingSubroutine));
                    executingSubroutine.LetReturnContinue = true;
                    nextBlock = executingSubroutine.ReturnTo.Element;
                    executingBlock.Deactivate();
                    break;
                }
            }

            return Task.FromResult<IDocumentElement<IBlock>>(nextBlock);
        }

        /// <summary>
        /// Reads the repeat's current order and repeat numbers into history entries before
        /// Deactivate is called, and the result of Deactivate becomes the position's current
        /// repeat.
        /// </summary>
        private void TerminateRepeat(IBlock block, IExecutionContext context)
        {
            var position = context.GetExtension<IPosition>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var executingRepeat = executingBlockContainer.GetExecutingBlock(block.ExecutionId);
            var executingRepeatTyped = executingRepeat as IExecutingRepeat;
            position.Current.ChangeHistory.Add(_changeFactory.CreateOrderChange(executingRepeat, executingRepeat.CurrentOrder));
            position.Current.ChangeHistory.Add(_changeFactory.CreateRepeatDeactivateChange(executingRepeat, executingRepeatTyped.RepeatNumbers));
            position.CurrentRepeat = executingRepeat.Deactivate();
        }
    }
}
