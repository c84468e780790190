/*
 * Data-map renderer for put blocks that tracks which variable is being set while the base put
 * renderer runs. Inside an interview-dependent scope, the variable is marked with the
 * interview-dependent value and the base rendering is skipped. Otherwise the variable's name is
 * tracked before the base renders, and tracking is cleared when the base moves on to the next
 * block.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Put)]
    sealed internal class PutBlockDataMapRenderer : PutBlockRenderer
    {
        public PutBlockDataMapRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper)
            : base(blockRendererRegistry, argumentHelper)
        {
        }

        protected override Task<bool> RenderAsync(IPutBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            // A value set inside an interview-dependent scope cannot be computed for the map, so
            // the variable receives the interview-dependent value instead of running the put.
            if (dataMapBuilder.HasMode(DataMapBuilderMode.InterviewDependentScope))
            {
                ArgumentHelper.SetVariableValue(context, block.VariableReference, Variable.InterviewDependentValue);
                return Task.FromResult(false);
            }

            // The name is looked up by the reference index in the questionnaire variable table and
            // stays tracked until NextBlockAsync resets it.
            dataMapBuilder.TrackVariable(context.Survey.Questionnaire.VariableTable[block.VariableReference.Index].Name);

            return base.RenderAsync(block, context, cancellationToken);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IPutBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            // Passing null ends tracking before control leaves the put block.
            dataMapBuilder.TrackVariable(null);
            return base.NextBlockAsync(block, context, fromChild, cancellationToken);
        }
    }
}
