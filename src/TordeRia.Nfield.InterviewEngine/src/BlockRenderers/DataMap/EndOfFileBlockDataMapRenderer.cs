/*
 * When the walk reaches the end of the questionnaire, it asks the data-map builder whether every
 * route has been visited. If not, it resets the builder against the questionnaire, clears all
 * variables and restarts at the document's first child, so the questionnaire is walked again until
 * all routes are covered. Only then does the base renderer choose the next element.
 */
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.EndOfFile)]
    internal sealed class EndOfFileBlockDataMapRenderer : EndOfFileBlockRenderer
    {
        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(IEndOfFileBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();

            if (!dataMapBuilder.AllRoutesVisited())
            {
                // The mode has switched node is not covered, reset builder
                await dataMapBuilder.ResetAsync(block.Document as IQuestionnaire);
                var variableTable = context.GetExtension<IVariableTable>();
                // Clearing variables makes each pass start from the same values as the first one,
                // so earlier answers cannot steer the next route.
                variableTable.ResetVariables();
                return block.Document.FirstChild;
            }

            var nextElement = await base.NextBlockAsync(block, context, fromChild, cancellationToken);
            return nextElement;

        }
    }
}
