/*
 * Data-map renderer for label blocks: it evaluates the block's text argument in the current
 * evaluator context and records the result as a label on the data map builder taken from the
 * execution context.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Label)]
    sealed internal class LabelBlockDataMapRenderer : BlockRendererBase<ILabelBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public LabelBlockDataMapRenderer(IArgumentHelper argumentHelper)
        {
            _argumentHelper = argumentHelper;
        }

        protected override Task<bool> RenderAsync(ILabelBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var label = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Value);
            dataMapBuilder.AddLabel(label);


            // Completes synchronously with a false result once the label is recorded; nothing is
            // awaited.
            return Task.FromResult(false);
        }
    }
}
