/*
 * Implements a subroutine call through flow control instead of output. Render does nothing, and
 * NextBlock decides where execution goes. The first time through, it records an activation change,
 * stores the call's order, activates the subroutine and jumps to its first child. When the return
 * flag is set, it clears the flag and continues after the call.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System;

    [BlockRendererDefinition(BlockType.CallSubroutine)]
    internal sealed class CallSubroutineBlockRenderer : BlockRendererBase<ICallSubroutineBlock>
    {
        private readonly IBlockFinder _blockFinder;
        private readonly InterviewExecution.IChangeFactory _changeFactory;

        public CallSubroutineBlockRenderer(IBlockFinder blockFinder, InterviewExecution.IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _blockFinder = blockFinder;
            _changeFactory = changeFactory;
        }

        protected override bool Render(ICallSubroutineBlock block, Nfield.InterviewEngine.InterviewExecution.IExecutionContext context)
        {
            Unused.Parameters(block, context);
            return false;
        }

        protected override IDocumentElement<IBlock> NextBlock(ICallSubroutineBlock block, Nfield.InterviewEngine.InterviewExecution.IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");
            // Throws if the named subroutine does not exist.
            var subroutineBlock = _blockFinder.FindSubroutine(block, block.SubroutineName);
            // An empty subroutine is treated as a no-op call.
            if (subroutineBlock.FirstChild == null)
            {
                return block.NextSibling;
            }

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var executingBlock = executingBlockContainer.GetExecutingBlock(subroutineBlock.ExecutionId);
            var executingSubroutine = executingBlock as Nfield.InterviewEngine.InterviewExecution.IExecutingSubroutine;
            // The flag is cleared when used, so the next pass over this call activates the
            // subroutine again.
            if (executingSubroutine.LetReturnContinue)
            {
                executingSubroutine.LetReturnContinue = false;
                return block.NextSibling;
            }

            // Refuses to enter a subroutine that is already active.
            if (executingBlock.Active)
            {
                throw new InvalidOperationException("Cannot recursively call a subroutine");
            }

            var position = context.GetExtension<InterviewExecution.IPosition>();
            // The activation goes into the current position's change history before the state is
            // changed.
            position.Current.ChangeHistory.Add(_changeFactory.CreateSubroutineActivateChange(executingBlock));
            executingBlock.CurrentOrder = block.Order;
            executingSubroutine.ActivateSubroutine(block);
            return subroutineBlock.FirstChild;
        }
    }
}
