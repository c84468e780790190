/*
 * Walks the questionnaire block by block from the current position in data-map engine mode and
 * streams the resulting data-map variables. It first yields six fixed header variables. It then
 * renders each block with the renderer registered for its type and takes the variables the
 * data-map builder produced. Variables without a table are yielded at once, while table variables
 * are buffered and released through OrderTableVariables. When a renderer returns no next block,
 * the walk climbs to the parent and asks the parent's renderer what follows it. When the top is
 * reached, the remaining table variables are released, followed by the questions the builder
 * reports as unused.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Nfield.DataMap.EngineDataMap;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.DataMap;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.DataMap
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class DataMapRenderer : ExecutionContextExtensionBase<IDataMapRenderer>, IDataMapRenderer
    {
        /// <summary>
        /// Filled on first use by the Position property and reused after that.
        /// </summary>
        private IPosition _position;
        private readonly IBlockRendererRegistry _blockRendererRegistry;

        public DataMapRenderer(IBlockRendererRegistry blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(blockRendererRegistry, nameof(blockRendererRegistry));

            _blockRendererRegistry = blockRendererRegistry;
        }

        public async IAsyncEnumerable<EngineVariable> RenderDataMapAsync([EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Buffer of table variables waiting to be numbered and flushed together by
            // OrderTableVariables.
            var variablesInTable = new List<EngineVariable>();

            IDocumentElement<IBlock> currentDocumentElementBlock = Position.Current.Block;
            IDocumentElement<IBlock> nextDocumentElementBlock = null;

            var dataMapBuilder = ExecutionContext.GetExtension<IDataMapBuilder>();
            // Set before the builder is reset and before any block is rendered, so the whole walk
            // runs in data-map mode.
            ExecutionContext.EngineMode = EngineMode.DataMap;

            IBlockRenderer nextBlockRenderer;

            await dataMapBuilder.ResetAsync(currentDocumentElementBlock.Document as IQuestionnaire);
            // Arguments are name, text, start position, length, type and maximum. For example,
            // INTNR covers positions 1 to 8, and its maximum of 99999999 is the largest
            // eight-digit value.
            yield return CreateEngineVariable("INTNR", "Interview number", 1, 8, 0, 99999999);
            yield return CreateEngineVariable("INTTIME", "Interview duration (sec)", 11, 5, 0, 99999);
            yield return CreateEngineVariable("SCRCNT", "Screen count", 16, 4, 0, 9999);
            yield return CreateEngineVariable("INTERNR", "Interviewer number", 21, 8, 3);
            yield return CreateEngineVariable("STIME", "Start time", 29, 12, 3);
            // CHANNEL has type 1, no maximum, and the fixed ChannelCodes list.
            yield return CreateEngineVariable("CHANNEL", "Channel", 60, 1, 1, null, ChannelCodes);

            while (true)
            {
                // A null block means the previous renderer had nothing after the last visited
                // element, so the walk moves up a level.
                if (currentDocumentElementBlock == null)
                {
                    // With no element or no parent element left, the walk is at the top: buffered
                    // table variables are flushed and the loop ends.
                    if (nextDocumentElementBlock.Element == null || nextDocumentElementBlock.Parent?.Element == null)
                    {
                        foreach (var dataMapVariable in OrderTableVariables(variablesInTable))
                        {
                            yield return dataMapVariable;
                        }

                        break;
                    }

                    // The parent becomes the current block, and its renderer is asked for the
                    // block after it, passing true, whereas the step within a level passes false.
                    nextBlockRenderer = _blockRendererRegistry.GetRendererForBlockType(nextDocumentElementBlock.Parent.Element.BlockType);

                    CurrentBlock = nextDocumentElementBlock.Parent.Element;

                    currentDocumentElementBlock = await nextBlockRenderer.NextBlockAsync(CurrentBlock, ExecutionContext, true, cancellationToken);
                    // Moving up one level here lets the next pass climb again if the parent has
                    // nothing after it either.
                    nextDocumentElementBlock = nextDocumentElementBlock.Parent;
                    continue;
                }

                CurrentBlock = currentDocumentElementBlock.Element;

                nextBlockRenderer = _blockRendererRegistry.GetRendererForBlockType(CurrentBlock.BlockType);

                var render = await nextBlockRenderer.RenderAsync(CurrentBlock, ExecutionContext, cancellationToken);

                if (render)
                {
                    foreach (var dataMapVariable in dataMapBuilder.Build())
                    {
                        // A variable from a table other than the builder's current one, with an
                        // empty parent-table array, first flushes the buffered table variables. If
                        // ParentTables is null, the comparison is false and nothing is flushed.
                        if (dataMapVariable.Table != dataMapBuilder.TableName && dataMapVariable.ParentTables?.Length == 0)
                        {
                            foreach (var dataMapVariable1 in OrderTableVariables(variablesInTable))
                            {
                                yield return dataMapVariable1;
                            }
                        }

                        if (dataMapVariable.Table == null)
                        {
                            // An extension such as "_R_1" becomes "_1" for a variable without a
                            // table.
                            dataMapVariable.TableQuestionExtension = dataMapVariable.TableQuestionExtension?.Replace("_R_", "_");
                            yield return dataMapVariable;
                        }
                        else
                        {
                            variablesInTable.Add(dataMapVariable);
                        }
                    }

                    dataMapBuilder.ClearVariables();
                }

                // Keeps the element just visited so that a null next block can climb from it.
                nextDocumentElementBlock = currentDocumentElementBlock;
                currentDocumentElementBlock = await nextBlockRenderer.NextBlockAsync(currentDocumentElementBlock.Element, ExecutionContext, false, cancellationToken);
                nextBlockRenderer = null;
            }

            // Reached only after the loop breaks at the top.
            foreach (var notUsedQuestion in dataMapBuilder.GetNotUsedQuestions())
            {
                yield return notUsedQuestion;
            }
        }

        /// <summary>
        /// Makes two passes over the buffered variables. The first pass finds a question count per
        /// table, and the second writes the counts and names onto each variable. Because this is a
        /// lazy iterator, the list is cleared only once the caller has enumerated it all.
        /// </summary>
        private static IEnumerable<EngineVariable> OrderTableVariables(List<EngineVariable> tableVariables)
        {
            var tableCounters = new Dictionary<string, int>();

            foreach (var tableVariable in tableVariables)
            {
                // The first variable of a table sets its counter to 1 whatever its TableOrder is,
                // and later ones raise it to their TableOrder. For example, orders 1, 2 and 3 give
                // 1, then max(1,2)=2, then max(2,3)=3.
                if (tableCounters.TryGetValue(tableVariable.Table, out int nextQuestion))
                {
                    tableCounters[tableVariable.Table] = System.Math.Max(nextQuestion, tableVariable.TableOrder);
                }
                else
                {
                    tableCounters[tableVariable.Table] = 1;
                }
            }

            foreach (var tableVariable in tableVariables)
            {
                tableVariable.TableQuestions = tableCounters[tableVariable.Table];
                // A parent table's count is updated only if that table also has variables in this
                // buffer.
                foreach (var parentTable in tableVariable.ParentTables)
                {
                    if (tableCounters.TryGetValue(parentTable.Table, out int parentTableQuestions))
                    {
                        parentTable.TableQuestions = parentTableQuestions;
                    }
                }

                // This test runs before the rewrite below, so a leading "_R_" still counts. For
                // example, table "Q5" with extension "_R_2" becomes extension "_2" and table
                // "Q5_2".
                var combine = tableVariable.ParentTables.Length != 0 || (tableVariable.TableQuestionExtension?.StartsWith("_R_") ?? false);

                tableVariable.TableQuestionExtension = tableVariable.TableQuestionExtension?.Replace("_R_", "_");

                if (combine)
                {
                    tableVariable.Table = tableVariable.Table + tableVariable.TableQuestionExtension;
                }

                yield return tableVariable;
            }

            // Empties the shared buffer after the last variable is yielded, so the next group
            // starts fresh.
            tableVariables.Clear();
        }

        private IBlock CurrentBlock
        {
            get => ExecutionContext.CurrentBlock;
            set => ExecutionContext.CurrentBlock = value;
        }

        private IPosition Position => _position ?? (_position = ExecutionContext.GetExtension<IPosition>());

        /// <summary>
        /// A constraint array is created only when a maximum is given; otherwise Constraints stays
        /// null.
        /// </summary>
        private static EngineVariable CreateEngineVariable(string Name, string QuestionText, int pos, int len, int variableType = 0, double? maximum = null, EngineVariableCode[] codes = null)
        {
            EngineVariableConstraint[] constraints = null;

            if (maximum.HasValue)
            {
                constraints = new[] { new EngineVariableConstraint { Maximum = maximum.Value } };
            }

            return new EngineVariable
            {
                Name = Name,
                QuestionText = QuestionText,
                Position = pos,
                Length = len,
                VariableType = variableType,
                Constraints = constraints,
                Codes = codes
            };
        }

        /// <summary>
        /// Codes 1 to 5 carry a channel name, and the STANDALONE entry is given no Code value.
        /// </summary>
        private static readonly EngineVariableCode[] ChannelCodes =
        {
            new EngineVariableCode { CodeText = "STANDALONE" },
            new EngineVariableCode { Code = 1, CodeText = "CATI" },
            new EngineVariableCode { Code = 2, CodeText = "CAWI" },
            new EngineVariableCode { Code = 3, CodeText = "CAPI" },
            new EngineVariableCode { Code = 4, CodeText = "CASI" },
            new EngineVariableCode { Code = 5, CodeText = "PAPI" }
        };
    }

}
