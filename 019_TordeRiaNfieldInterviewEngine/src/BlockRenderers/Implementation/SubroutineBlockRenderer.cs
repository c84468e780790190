/*
 * Decides where execution goes around a subroutine block. The block renders nothing itself. When
 * NextBlock is not reached from a child, it moves on to the next sibling. When a child has
 * finished, it records a deactivation change, lets the executing subroutine's return continue,
 * deactivates it and jumps to its stored return target.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Subroutine)]
    internal sealed class SubroutineBlockRenderer : CompoundBlockRendererBase<ISubroutineBlock>
    {
        private readonly IChangeFactory _changeFactory;

        public SubroutineBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IChangeFactory changeFactory) : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");

            _changeFactory = changeFactory;
        }

        protected override bool Render(ISubroutineBlock block, IExecutionContext context)
        {
            Unused.Parameters(block, context);
            return false;
        }

        protected override IDocumentElement<IBlock> NextBlock(ISubroutineBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // With fromChild false, the subroutine's own children are not entered here; the next
            // sibling is returned instead.
            if (!fromChild)
            {
                return block.NextSibling;
            }

            var position = context.GetExtension<IPosition>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();

            var executingBlock = executingBlockContainer.GetExecutingBlock(block.ExecutionId);
            // The executing block registered under this block's ExecutionId is expected to be an
            // IExecutingSubroutine for the steps below.
            var executingSubroutine = executingBlock as IExecutingSubroutine;

            // The change is created and recorded from the executing subroutine before
            // LetReturnContinue is set and before the block is deactivated; ReturnTo is also read
            // before Deactivate runs.
            position.Current.ChangeHistory.Add(_changeFactory.CreateSubroutineDeactivateChange(executingSubroutine));
            executingSubroutine.LetReturnContinue = true;
            var nextElement = executingSubroutine.ReturnTo;

            executingBlock.Deactivate();

            return nextElement;
        }
    }
}
