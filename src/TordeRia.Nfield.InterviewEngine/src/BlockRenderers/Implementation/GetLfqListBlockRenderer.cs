/*
 * Renderer that fetches a list of quota levels for a quota variable from the context's
 * ILfqListProvider. It writes the levels into an array variable and the available-level count into
 * a result argument. The list is matched to the length of the result array, so the variable is
 * always filled completely.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Linq;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.GetLfqList)]
    internal sealed class GetLfqListBlockRenderer : BlockRendererBase<IGetLfqListBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public GetLfqListBlockRenderer(IArgumentHelper argumentHelper)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            _argumentHelper = argumentHelper;
        }

        protected override async System.Threading.Tasks.Task<bool> RenderAsync(IGetLfqListBlock block, IExecutionContext context, System.Threading.CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var lfqListProvider = context.GetExtension<ILfqListProvider>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            // Both variable definitions are looked up by the index held in the block's arguments,
            // and the provider is queried by the quota variable's name.
            var quotaVariable = evaluatorContext.GetVariableDefinition(block.QuotaVariable.Index);
            var resultVariable = evaluatorContext.GetVariableDefinition(block.Result.Index);

            var result =  await lfqListProvider.GetLfqListAsync(quotaVariable.Name, cancellationToken);

            var resultLevelCount = result.Levels.Count();
            // The levels are cut to the array length and padded with empty strings. Example: with
            // ArrayLength 5, three levels give three levels plus two empty strings, and seven
            // levels give the first five.
            var backupResult = result.Levels.Take(resultVariable.ArrayLength).ToList();
            if (resultLevelCount < resultVariable.ArrayLength)
            {
                backupResult.AddRange((Enumerable.Repeat(string.Empty, resultVariable.ArrayLength - resultLevelCount)));
            }
            // ResultCount receives the provider's AvailableLevelCount, not the number of levels
            // copied, so the two can differ.
            _argumentHelper.SetArgumentValue(block, context, block.ResultCount, result.AvailableLevelCount);
            _argumentHelper.SetVariableValue(context, block.Result, backupResult);

            return false;
        }
    }
}
