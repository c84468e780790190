/*
 * Loops a repeat block over its children. Render does nothing; NextBlock picks where execution
 * goes. The first visit activates the repeat and later visits record its order, each change going
 * into the current position's change history. It then advances CurrentOrder past excluded
 * repetitions and returns the first child for the next included one. Once the count is used up it
 * records deactivation and continues with the next sibling.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System.Globalization;
    using QuickCode;
    using InterviewExecution;
    using StructuredDocuments;

    [BlockRendererDefinition(BlockType.Repeat)]
    internal sealed class RepeatBlockRenderer : CompoundBlockRendererBase<IRepeatBlock>
    {
        private readonly IControlHandler _controlHandler;
        private readonly IChangeFactory _changeFactory;

        public RepeatBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IControlHandler controlHandler, IChangeFactory changeFactory)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(controlHandler, "controlHandler");
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _controlHandler = controlHandler;
            _changeFactory = changeFactory;
        }

        protected override bool Render(IRepeatBlock block, IExecutionContext context)
        {
            Unused.Parameters(block, context);
            return false;
        }

        protected override IDocumentElement<IBlock> NextBlock(IRepeatBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // A repeat with no children is skipped without activating it or touching the change
            // history.
            if (block.FirstChild == null)
            {
                return block.NextSibling;
            }

            var positionHolder = context.GetExtension<IPosition>();
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();

            var repeatBlock = executingBlockContainer.GetExecutingBlock(block.ExecutionId);
            var executingRepeat = (IExecutingRepeat)repeatBlock;
            // CurrentOrder 0 means the repeat has not started. Activation gets the enclosing
            // repeat, count, order and randomizer, and this repeat becomes the current one.
            if (repeatBlock.CurrentOrder == 0)
            {
                positionHolder.Current.ChangeHistory.Add(_changeFactory.CreateRepeatActivateChange(repeatBlock));
                executingRepeat.ActivateRepeat(positionHolder.CurrentRepeat, block.Count, block.RepeatOrder, context.GetExtension<IRandomizer>());
                positionHolder.CurrentRepeat = repeatBlock;
            }
            else
            {
                // Coming back from its children, the current order is recorded before it is
                // advanced below.
                positionHolder.Current.ChangeHistory.Add(_changeFactory.CreateOrderChange(repeatBlock, repeatBlock.CurrentOrder));
            }

            if (!executingRepeat.HasRepeatEnded)
            {
                var controlBlockHolder = block as IControlBlockHolder;
                IEvaluatorContext evaluationContext = context.GetExtension<IEvaluatorContext>();

                // Example with Count 3: after the first pass CurrentOrder is 1 and becomes 2. If
                // repetition 2 is excluded it becomes 3; if that is also excluded, the loop ends
                // and the repeat is deactivated.
                while (repeatBlock.CurrentOrder < block.Count)
                {
                    repeatBlock.CurrentOrder += 1;
                    // The runtime id comes from CurrentRepetition, not CurrentOrder, so the
                    // exclusion check sees the repetition value for this step.
                    var runtimeId = repeatBlock.CurrentRepetition.ToString(CultureInfo.InvariantCulture);
                    if (!_controlHandler.ExcludeThisItem(controlBlockHolder, runtimeId, evaluationContext))
                    {
                        return block.FirstChild;
                    }
                }
            }
            positionHolder.Current.ChangeHistory.Add(_changeFactory.CreateRepeatDeactivateChange(repeatBlock, executingRepeat.RepeatNumbers));
            // The current repeat switched on activation is replaced by the result of Deactivate.
            positionHolder.CurrentRepeat = repeatBlock.Deactivate();
            return block.NextSibling;
        }
    }
}
