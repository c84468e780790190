/*
 * Renders a date block for data-map output: it records the block's target question as used in the
 * context's data map builder, then renders exactly as the base date renderer does.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Date)]
    internal sealed class DateBlockDataMapRenderer : DateBlockRenderer
    {
        public DateBlockDataMapRenderer(IArgumentHelper argumentHelper, IExpressionEvaluator expressionEvaluator)
            : base(argumentHelper, expressionEvaluator)
        { }

        protected override Task<bool> RenderAsync(IDateBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // The question is recorded before base rendering, so it is registered even when that
            // render returns false.
            context.GetExtension<IDataMapBuilder>()
                .AddUsedQuestion(block.Target.GetQuestionNumber());
            // The base task is returned unchanged.
            return base.RenderAsync(block, context, cancellationToken);
        }
    }
}
