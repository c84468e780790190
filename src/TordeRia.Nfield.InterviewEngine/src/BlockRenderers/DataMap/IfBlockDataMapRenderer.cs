/*
 * Decides, in data-map mode, whether to walk into an if block's children. An interview-dependent
 * condition puts the builder into InterviewDependentScope; the body is then entered when the
 * block's line number is non-zero, otherwise only when the decision stored under the block's
 * unique id allows it. A condition that does not depend on the interview enters the body when
 * true. Every other path, including the return from a child, removes the scope mode and lets the
 * base move on.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.If)]
    internal sealed class IfBlockDataMapRenderer : CompoundBlockRendererBase<IIfBlock>
    {
        private IExpressionEvaluator _expressionEvaluator;

        public IfBlockDataMapRenderer(
            IBlockRendererRegistry blockRendererRegistry,
            IExpressionEvaluator expressionEvaluator)
            : base(blockRendererRegistry)
        {
            this._expressionEvaluator = expressionEvaluator;
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        protected override Task<bool> RenderAsync(
            IIfBlock block,
            IExecutionContext context,
            CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(IIfBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            if (!fromChild && block.FirstChild != null)
            {
                var evaluatorContext = context.GetExtension<IEvaluatorContext>();

                var evaluateArgument = this._expressionEvaluator.EvaluateArgument(block.Condition, evaluatorContext);
                if (evaluateArgument.IsInterviewDependent)
                {
                    dataMapBuilder.AddMode(DataMapBuilderMode.InterviewDependentScope);

                    if ((block.LineNumber != 0) || dataMapBuilder.AddOrGetDecision(block.UniqueId()).MakeDecision(true))
                    {
                        return block.FirstChild;
                    }
                }
                else if (evaluateArgument.ToBoolean())
                {
                    return block.FirstChild;
                }
            }

            // Also reached when returning from a child, so the interview-dependent scope ends once
            // the body has been walked.
            dataMapBuilder.RemoveMode(DataMapBuilderMode.InterviewDependentScope);
            var nextElement = await base.NextBlockAsync(block, context, fromChild, cancellationToken);
            return nextElement;
        }
    }
}
