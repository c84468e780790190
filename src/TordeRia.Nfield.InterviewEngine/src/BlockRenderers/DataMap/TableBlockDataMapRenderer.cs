/*
 * Turns a table block into table metadata for the data map. The name and description are parsed
 * from the block's argument. The enclosing repeat is then flagged as having a table, and its
 * runtime repeat is given the name so that nested tables can find it. Tables around the repeat are
 * collected as parents. If the repeat has a control block, its current category can supply the
 * iteration id, the properties and, for a matrix, the description. The result goes to SetTable.
 */
using Nfield.DataMap.EngineDataMap;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Table)]
    internal sealed class TableBlockDataMapRenderer : BlockRendererBase<ITableBlock>
    {
        private IArgumentHelper _argumentHelper;
        private IExpressionEvaluator _expressionEvaluator;

        public TableBlockDataMapRenderer(IArgumentHelper argumentHelper, IExpressionEvaluator expressionEvaluator)
        {
            _argumentHelper = argumentHelper;
            _expressionEvaluator = expressionEvaluator;
        }

        protected override Task<bool> RenderAsync(ITableBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            var (tableName, tableDescription) = ParseNameAndDescription(ref block, evaluatorContext);

            // A null name means the argument's text block does not start with simple text; nothing
            // is recorded in that case, not even the repeat's table flag.
            if (tableName == null)
            {
                return Task.FromResult(false);
            }

            // The table is expected to sit inside a repeat, and the current repeat must be an
            // IExecutingRepeat; both are used below without checks.
            var repeatBlock = block.FindTypedParent<IRepeatBlock>();

            var executingBlocks = context.GetExtension<IExecutingBlockContainer>();
            var ownerExecutingBlock = evaluatorContext.CurrentRepeat;
            var ownerExecutingRepeat = (IExecutingRepeat)ownerExecutingBlock;

            string runtimeOwnerId = executingBlocks.GetRuntimeId(repeatBlock);

            dataMapBuilder.SetRepeatHasTable(runtimeOwnerId, true);

            // Storing the name and description on the running repeat is what lets FindParentTables
            // report this table as a parent of tables nested deeper.
            ownerExecutingRepeat.TableName = tableName;
            ownerExecutingRepeat.TableDescription = tableDescription;
            // FindParentTables walks outward from the repeat's parent and pushes inner tables
            // first. The stack therefore enumerates outermost first: with repeat A containing B
            // containing this one, pushes are B then A and enumeration yields A, B.
            var stack = new Stack<KeyValuePair<string, string>>();
            FindParentTables(repeatBlock.Parent.Element, stack, executingBlocks);
            var tableProperties = new TableBuilderProperties
            {
                TableName = tableName,
                TableDescription = tableDescription,
                TableIteration = ownerExecutingBlock.CurrentRepetition,
                TableMaxIteration = repeatBlock.Count,
                Parents = stack
            };

            // Without a control block the iteration id and properties stay unset and the parsed
            // description is kept.
            var controlBlock = ((IControlBlockHolder)repeatBlock).Control;
            if (controlBlock != null)
            {
                var category = GetCategory(controlBlock, context);

                tableProperties.TableIterationId = category.GetTableIterationId();
                tableProperties.TableProperties = category.GetTableProperties();
                // For a matrix the description is replaced by the matrix label for the current
                // category, with line feeds and repeated spaces collapsed and the ends trimmed.
                // This happens only when a label exists.
                if (controlBlock is MatrixBlock)
                {
                    var matrixText = category.GetTableLabel(evaluatorContext, _expressionEvaluator);
                    if (matrixText != null)
                    {
                        tableProperties.TableDescription = matrixText.RemoveLineFeedsAndMultipleSpaces().Trim();
                    }
                }
            }

            dataMapBuilder.SetTable(tableProperties);
            return Task.FromResult(false);
        }

        /// <summary>
        /// Returns null when there is no control block, or when its question number is null or -1.
        /// Otherwise it looks up the category for that question at the current repetition of the
        /// current repeat.
        /// </summary>
        public static IResponseBlock GetCategory(IControlBlock controlBlock, IExecutionContext context)
        {
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            var repeatIteration = evaluatorContext.CurrentRepeat.CurrentRepetition;

            var questionNumber = controlBlock?.VariableOrQuestion.GetQuestionNumber();
            if (questionNumber == null || questionNumber == -1)
            {
                return null;
            }
            return evaluatorContext.FindCategory(questionNumber.Value, repeatIteration);
        }

        /// <summary>
        /// Splitting on the first whitespace run separates the table name from its description.
        /// </summary>
        static readonly Regex WhitespaceRegex = new Regex(@"\s+");
        /// <summary>
        /// Tracked variables are ignored only while the argument text is evaluated; the flag is
        /// reset to false on both return paths.
        /// </summary>
        private (string tableName, string tableDescription) ParseNameAndDescription(ref ITableBlock block, IEvaluatorContext evaluatorContext)
        {
            evaluatorContext.IgnoreTrackedVariables = true;
            if (block.NameAndDescription is TextBlockArgument tba && !(tba.TextBlock.FirstChild is SimpleTextBlock))
            {
                evaluatorContext.IgnoreTrackedVariables = false;
                return (null, null);
            }
            var text = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.NameAndDescription);
            evaluatorContext.IgnoreTrackedVariables = false;
            // With a limit of 2, "Brands  Brand awareness " gives name "Brands" and description
            // "Brand awareness". A single word gives a null description.
            string[] nameAndDescription = WhitespaceRegex.Split(text, 2);
            return (nameAndDescription[0], nameAndDescription.Length > 1 ? nameAndDescription[1].TrimEnd() : null);
        }

        /// <summary>
        /// The walk climbs through the parents and pushes only repeats whose runtime table name is
        /// set. When it meets a subroutine, it first walks recursively from the block the
        /// subroutine returns to, so tables around the call site are included before it continues
        /// upward.
        /// </summary>
        private static void FindParentTables(IBlock block, Stack<KeyValuePair<string, string>> parents, IExecutingBlockContainer executingBlocks)
        {
            while(block != null)
            {
                if (block.BlockType == BlockType.Repeat)
                {
                    var executingBlock = executingBlocks.GetExecutingBlock(block.ExecutionId, false);
                    var executingBlockAsRepeat = (IExecutingRepeat)executingBlock;
                    if (executingBlockAsRepeat.TableName != null)
                    {
                        parents.Push(new KeyValuePair<string, string>(executingBlockAsRepeat.TableName, executingBlockAsRepeat.TableDescription));
                    }
                }
                if (block.BlockType == BlockType.Subroutine)
                {
                    var sb = (IExecutingSubroutine)executingBlocks.GetExecutingBlock(block.ExecutionId, false);
                    FindParentTables(sb.ReturnTo.Element, parents, executingBlocks);
                }
                block = block.Parent?.Element;
            }
        }
    }
}
