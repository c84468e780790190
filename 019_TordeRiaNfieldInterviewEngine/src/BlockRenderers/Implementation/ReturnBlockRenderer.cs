/*
 * Handles a return statement: it renders nothing and instead decides where execution continues.
 * NextBlock walks up the ancestors, deactivating each enclosing repeat from innermost outwards,
 * until it reaches a subroutine. It then records a deactivate change for that subroutine, flags it
 * with LetReturnContinue, deactivates it and continues at its ReturnTo block. If no subroutine
 * encloses the return, the walk stops at the root block or at a null parent element.
 */
using System.Diagnostics.CodeAnalysis;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.ReturnBlock)]
    internal sealed class ReturnBlockRenderer : BlockRendererBase<IReturnBlock>
    {
        private readonly IChangeFactory _changeFactory;

        public ReturnBlockRenderer(IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");

            _changeFactory = changeFactory;
        }

        protected override bool Render(IReturnBlock block, IExecutionContext context)
        {
            Unused.Parameters(block, context);
            return false;
        }

        protected override IDocumentElement<IBlock> NextBlock(IReturnBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var container = block as IBlock;
            while (true)
            {
                // Reached without passing a subroutine, so the topmost block is returned and no
                // subroutine is deactivated.
                if (container.Parent == null)
                {
                    return container;
                }
                // Repeats are terminated as they are passed, so every repeat between the return
                // and the subroutine ends.
                container = container.Parent.Element;
                if (container == null)
                {
                    return null;
                }
                if (container.BlockType == BlockType.RepeatBlock)
                {
                    // Break out of all repeats
                    TerminateRepeat(container, context);
                }
                else if (container.BlockType == BlockType.SubroutineBlock)
                {
                    break;
                }
            }

            // Deactivate Subroutine and continue after uncompletedBlock
            var position = context.GetExtension<IPosition>();
            var containerBlocks = context.GetExtension<IExecutingBlockContainer>();

            var subroutineBlock = containerBlocks.GetExecutingBlock(container.ExecutionId);
            IExecutingSubroutine subroutine = (subroutineBlock as IExecutingSubroutine);

            position.Current.ChangeHistory.Add(_changeFactory.CreateSubroutineDeactivateChange(subroutine));
            subroutine.LetReturnContinue = true;
            // ReturnTo is read before Deactivate is called on the subroutine.
            container = subroutine.ReturnTo.Element;
            subroutineBlock.Deactivate();
            return container;
        }

        /// <summary>
        /// Records the repeat's current order and its repeat numbers as changes in the position
        /// history, then stores the result of Deactivate as the position's current repeat.
        /// </summary>
        private void TerminateRepeat(IBlock block, IExecutionContext context)
        {
            var position = context.GetExtension<IPosition>();
            var containerBlocks = context.GetExtension<IExecutingBlockContainer>();

            var repeatBlock = containerBlocks.GetExecutingBlock(block.ExecutionId);
            IExecutingRepeat repeat = (repeatBlock as IExecutingRepeat);
            position.Current.ChangeHistory.Add(_changeFactory.CreateOrderChange(repeatBlock, repeatBlock.CurrentOrder));
            position.Current.ChangeHistory.Add(_changeFactory.CreateRepeatDeactivateChange(repeatBlock, repeat.RepeatNumbers));
            position.CurrentRepeat = repeatBlock.Deactivate();
        }
    }
}
