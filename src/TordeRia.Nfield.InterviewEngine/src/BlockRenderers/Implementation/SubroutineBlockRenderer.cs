/*
 * Controls flow for a subroutine block, which renders nothing itself. When the block is reached in
 * sequence, it is passed over to its next sibling. When it is reached after its children finish,
 * the active subroutine is looked up by execution id, marked to let its return continue and
 * deactivated, and control goes to its ReturnTo block.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Subroutine), DataMapRendererDefinition(BlockType.Subroutine)]
    internal sealed class SubroutineBlockRenderer : CompoundBlockRendererBase<ISubroutineBlock>
    {
        private readonly IChangeFactory _changeFactory;

        public SubroutineBlockRenderer(IBlockRendererRegistry blockRendererRegistry,
                                       IChangeFactory changeFactory)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _changeFactory = changeFactory;
        }

        protected override Task<bool> RenderAsync(ISubroutineBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(ISubroutineBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // When fromChild is false, execution moves straight to the next sibling.
            if (!fromChild)
            {
                return Task.FromResult(block.NextSibling);
            }

            var position = context.GetExtension<IPosition>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();

            var executingBlock = executingBlockContainer.GetExecutingBlock(block.ExecutionId);
            // The executing block registered for this id must be an IExecutingSubroutine;
            // otherwise the cast throws InvalidCastException.
            var executingSubroutine = (IExecutingSubroutine)executingBlock;

            // Add change to "undo" subroutine activation (when moving to next module)
            position.Current.ChangeHistory.Add(_changeFactory.CreateSubroutineDeactivateChange(executingSubroutine));

            executingSubroutine.LetReturnContinue = true;

            // ReturnTo is read before Deactivate is called. The deactivate change is recorded
            // before any state changes, so moving back can undo it.
            var nextBlock = executingSubroutine.ReturnTo;
            executingBlock.Deactivate();

            return Task.FromResult(nextBlock);
        }
    }
}
