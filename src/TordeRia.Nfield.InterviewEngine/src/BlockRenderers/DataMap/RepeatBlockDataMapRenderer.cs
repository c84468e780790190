/*
 * Data-map renderer for repeat blocks that wraps the base repeat renderer with builder
 * bookkeeping. Entering a repeat clears the tracked variables and saves the table state. After the
 * base chooses the next block, leaving the loop ends the repeat, marks its line reachable and
 * restores the table. Starting another round instead opens a repeat and resets its table flag.
 * Repeats with ordering options also mark each variable tracked by the builder as interview
 * dependent, and a round inside an unreachable scope deactivates the repeat and jumps past it.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Repeat)]
    sealed internal class RepeatBlockDataMapRenderer : RepeatBlockRenderer
    {
        public RepeatBlockDataMapRenderer(IBlockRendererRegistry blockRendererRegistry, IControlHandler controlHandler, IChangeFactory changeFactory)
            : base(blockRendererRegistry, controlHandler, changeFactory)
        {
        }

        protected override Task<bool> RenderAsync(IRepeatBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            // Clear marked variables starting up a repeat
            dataMapBuilder.ClearTrackedVariables().SaveTable();

            return base.RenderAsync(block, context, cancellationToken);
        }

        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(IRepeatBlock block, IExecutionContext context,
            bool fromChild, CancellationToken cancellationToken)
        {
            // The base renderer decides first; its result is then compared with the next sibling
            // to tell an exit from a new round.
            var nextBlock = await base.NextBlockAsync(block, context, fromChild, cancellationToken);

            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            var executingBlocks = context.GetExtension<IExecutingBlockContainer>();
            var runtimeId = executingBlocks.GetRuntimeId(block);

            // Handle return
            if (nextBlock == block.NextSibling)
            {
                dataMapBuilder.EndRepeat().SetReachable(block.LineNumber).RestoreTable(runtimeId);

                // For repeats whose options include the ordering flags tested by HasFlags, every
                // variable tracked by the builder is overwritten with the interview-dependent
                // value.
                if (block.Options.HasFlags(QuestionnaireItemOptions.RandomizeOrder, QuestionnaireItemOptions.RotateOrder,
                    QuestionnaireItemOptions.DisplayInOrder))
                {
                    var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();

                    // Mark all tracked variables as interview dependent
                    foreach (var markedVariable in dataMapBuilder.MarkedVariables)
                    {
                        // Single throws unless exactly one variable has the tracked name; the
                        // index kept alongside the item is its position in the variable table.
                        var value = context.Survey.Questionnaire.VariableTable.Select((item, index) => new { item, index }).Single(v => v.item.Name.Equals(markedVariable));
                        if (value.item.ArrayLength > 0)
                        {
                            // Array variables are marked at every element from 1 to ArrayLength,
                            // while a scalar uses index 0.
                            for (int i = 1; i <= value.item.ArrayLength; i++)
                            {
                                variableValuesHelper.SetVariableValue(value.index, i, Variable.InterviewDependentValue, false);
                            }
                        }
                        else
                        {
                            variableValuesHelper.SetVariableValue(value.index, 0, Variable.InterviewDependentValue, false);
                        }
                    }
                }
            }
            else
            {
                // We are entering a new round in the repeat loop
                if (dataMapBuilder.HasMode(DataMapBuilderMode.UnreachableScope))
                {
                    // Continue through block
                    var position = context.GetExtension<IPosition>();
                    var executingRepeat = executingBlocks.GetExecutingBlock(block.ExecutionId);

                    position.Current.ChangeHistory.Add(_changeFactory.CreateRepeatDeactivateChange(executingRepeat, ((IExecutingRepeat)executingRepeat).RepeatNumbers));
                    position.CurrentRepeat = executingRepeat.Deactivate();

                    dataMapBuilder.SetReachable(block.LineNumber);
                    return block.NextSibling;
                }
                dataMapBuilder.StartRepeat();
                // Each new round starts with no table recorded for this repeat's runtime id.
                dataMapBuilder.SetRepeatHasTable(runtimeId, false);
            }
                
            return nextBlock;
        }

        protected override bool SkippingMissingControlCategories(IRepeatBlock block)
        {
            // Whether missing control categories are skipped comes straight from the block's
            // SkipMissingCategories flag.
            return block.SkipMissingCategories;
        }
    }
}
