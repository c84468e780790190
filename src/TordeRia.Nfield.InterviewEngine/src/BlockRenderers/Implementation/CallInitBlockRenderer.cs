/*
 * Handles a call to the init block. Rendering clears the position history. NextBlockAsync then
 * activates the init block's executing subroutine, with the block after the call as its return
 * point, and continues at the init block's first child. When there is no init block, the init
 * block is empty, or the interview is resuming, execution just moves to the next sibling.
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

    [BlockRendererDefinition(BlockType.CallInit)]
    internal sealed class CallInitBlockRenderer : BlockRendererBase<ICallInitBlock>
    {
        private readonly IBlockFinder _blockFinder;

        public CallInitBlockRenderer(IBlockFinder blockFinder)
        {
            Ensure.ArgumentNotNull(blockFinder, nameof(blockFinder));

            _blockFinder = blockFinder;
        }

        protected override Task<bool> RenderAsync(ICallInitBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var position = context.GetExtension<IPosition>();
            // History is cleared when the call renders, whether or not the init block is then
            // entered.
            position.ClearHistory();
            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(ICallInitBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            var init = _blockFinder.FindInitBlock(block);
            // A resuming interview skips init even when the init block has content.
            if (init?.FirstChild == null || context.GetExtension<IInterviewResumeState>().IsResuming)
            {
                return Task.FromResult<IDocumentElement<IBlock>>(block.NextSibling);
            }

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var executingBlock = executingBlockContainer.GetExecutingBlock(init.ExecutionId);

            var executingSubroutine = executingBlock as IExecutingSubroutine;
            // The init block's executing block is already active when this call is reached from
            // inside init, so this throws instead of re-entering.
            if (executingBlock.Active)
            {
                throw new InvalidOperationException("Cannot recursively call init");
            }

            // Unlike a subroutine call, init is activated with the block after the call, not with
            // the call block itself.
            executingSubroutine.ActivateSubroutine(block.NextSibling);

            return Task.FromResult(init.FirstChild);
        }
    }
}
