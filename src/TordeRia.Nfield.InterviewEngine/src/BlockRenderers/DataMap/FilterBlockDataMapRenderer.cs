/*
 * Maps a filter block in data-map mode. On entry from outside, with children present, it evaluates
 * the condition, converts it to a filter, tells the builder whether to skip that filter and enters
 * the first child. On return from a child, or for an empty block, it clears the filter and hands
 * navigation to the base, so AddFilter and ClearFilter bracket the children.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Filter)]
    internal sealed class FilterBlockDataMapRenderer : CompoundBlockRendererBase<IIfBlock>
    {
        private IExpressionEvaluator _expressionEvaluator;

        public FilterBlockDataMapRenderer(
            IBlockRendererRegistry blockRendererRegistry,
            IExpressionEvaluator expressionEvaluator
        )
            : base(blockRendererRegistry)
        {
            _expressionEvaluator = expressionEvaluator;
        }

        protected override Task<bool> RenderAsync(IIfBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(IIfBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();

            if (!fromChild && block.FirstChild != null)
            {
                var evaluatorContext = context.GetExtension<IEvaluatorContext>();
                // The evaluated result tells whether the condition depends on interview data; the
                // converted filter below is what gets recorded.
                var expressionResult = this._expressionEvaluator.EvaluateArgument(block.Condition, evaluatorContext);
                (var filter, var ignoreFilter) = block.Condition.ConvertExpression(_expressionEvaluator, evaluatorContext);

                // Skip when the condition is fixed and false regardless of answers, or when
                // conversion yields exactly the false filter and the ignore flag is not set.
                var skipFilter = (!expressionResult.IsInterviewDependent && !expressionResult.ToBoolean()) || (filter.SequenceEqual(ExpressionExtensions.FalseFilter) && !ignoreFilter);

                // A skipped filter longer than FalseFilter is replaced by FalseFilter itself; a
                // shorter or equal one is kept.
                if (skipFilter && filter.Length > ExpressionExtensions.FalseFilter.Length)
                {
                    filter = ExpressionExtensions.FalseFilter;
                }

                dataMapBuilder.AddFilter(filter, skipFilter);
                // Children are entered even when skipFilter is true; the flag only goes to the
                // builder.
                return block.FirstChild;
            }
            else
            {
                // Also runs for a filter block with no children, where no filter was added.
                dataMapBuilder.ClearFilter();
            }
            var nextElement = await base.NextBlockAsync(block, context, fromChild, cancellationToken);
            return nextElement;
        }
    }
}
