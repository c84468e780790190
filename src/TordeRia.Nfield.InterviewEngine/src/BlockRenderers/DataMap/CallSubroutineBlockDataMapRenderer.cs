/*
 * Extends the subroutine call renderer for data-map building by adjusting the builder's mode stack
 * each time the call's next block is chosen, before the base renderer continues. The subroutine is
 * looked up by name and its executing state is read from the execution context. That state's
 * LetReturnContinue flag both decides which way the mode stack moves and records the choice for
 * later calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.CallSubroutine)]
    internal class CallSubroutineBlockDataMapRenderer : CallSubroutineBlockRenderer
    {
        private readonly IBlockFinder _blockFinder;

        public CallSubroutineBlockDataMapRenderer(
            IBlockFinder blockFinder,
            IChangeFactory changeFactory)
            : base(blockFinder, changeFactory)
        {
            _blockFinder = blockFinder;
        }

        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(ICallSubroutineBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var builder = context.GetExtension<IDataMapBuilder>();
            var subroutine = _blockFinder.FindSubroutine(block, block.SubroutineName);
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var executingBlock = executingBlockContainer.GetExecutingBlock(subroutine.ExecutionId);
            var executingSubroutine = executingBlock as IExecutingSubroutine;

            // A subroutine with no first child, or one whose flag is already set, pops a mode.
            // HasEmptyBody is tested first, so the flag is not read for an empty subroutine.
            if (HasEmptyBody(subroutine) || IsInButtonScope(executingSubroutine))
            {
                builder.PopMode();
            }
            else
            {
                // Otherwise UnreachableScope and ButtonScope are pushed together. When the builder
                // then reports UnreachableScope, the flag is set, so a later call for the same
                // subroutine with the flag still set takes the pop branch.
                builder.PushMode(DataMapBuilderMode.UnreachableScope | DataMapBuilderMode.ButtonScope);

                if (builder.HasMode(DataMapBuilderMode.UnreachableScope))
                {
                    executingSubroutine.LetReturnContinue = true;
                }
            }
            var blockUnderSegment = await base.NextBlockAsync(block, context, fromChild, cancellationToken);
            return blockUnderSegment;
        }

        private static Boolean HasEmptyBody(ISubroutineBlock subroutine)
        {
            return (subroutine.FirstChild == null);
        }

        private static Boolean IsInButtonScope(IExecutingSubroutine executingSubroutine)
        {
            return executingSubroutine.LetReturnContinue;
        }
    }
}
