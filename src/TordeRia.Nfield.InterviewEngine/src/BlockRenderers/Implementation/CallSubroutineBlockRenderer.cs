/*
 * Handles a call to a named subroutine. Rendering does nothing; NextBlockAsync decides where
 * execution goes. On entry, it records an activation change in the current position's change
 * history, stores the call's order on the executing block, activates the subroutine with the call
 * block, and continues at the subroutine's first child. When LetReturnContinue is set on the
 * executing subroutine, the next visit to the call clears the flag and moves past it.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockRendererDefinition(BlockType.CallSubroutine)]
    internal class CallSubroutineBlockRenderer : BlockRendererBase<ICallSubroutineBlock>
    {
        private readonly IBlockFinder _blockFinder;

        private readonly IChangeFactory _changeFactory;

        public CallSubroutineBlockRenderer(IBlockFinder blockFinder, IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(blockFinder, nameof(blockFinder));
            Ensure.ArgumentNotNull(changeFactory, nameof(changeFactory));

            _blockFinder = blockFinder;
            _changeFactory = changeFactory;
        }

        protected override Task<bool> RenderAsync(ICallSubroutineBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(ICallSubroutineBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            var subroutine = _blockFinder.FindSubroutine(block, block.SubroutineName);
            // A subroutine without children is skipped, and it is neither activated nor recorded.
            if (subroutine.FirstChild == null)
            {
                return Task.FromResult<IDocumentElement<IBlock>>(block.NextSibling);
            }

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var executingBlock = executingBlockContainer.GetExecutingBlock(subroutine.ExecutionId);
            var executingSubroutine = executingBlock as IExecutingSubroutine;

            // The flag is checked before Active, so a return continues past the call even while
            // the subroutine is still active. Clearing the flag lets a later call enter again.
            if(executingSubroutine.LetReturnContinue)
            {
                executingSubroutine.LetReturnContinue = false;
                return Task.FromResult<IDocumentElement<IBlock>>(block.NextSibling);
            }
            else if (executingBlock.Active)
            {
                throw new InvalidOperationException("Cannot recursively call a subroutine");
            }

            var position = context.GetExtension<IPosition>();
            // The change is recorded before the executing block's order and activation are
            // changed.
            position.Current.ChangeHistory.Add(_changeFactory.CreateSubroutineActivateChange(executingBlock));

            executingBlock.CurrentOrder = block.Order;
            // The call block itself is passed in, unlike the init call, which passes the block
            // after it.
            executingSubroutine.ActivateSubroutine(block);

            return Task.FromResult(subroutine.FirstChild);
        }
    }
}
