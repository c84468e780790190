/*
 * Handles a data-fetch block. It evaluates the block's query text and fetches rows for the survey
 * id and respondent key. The row count is written into the block's count argument, and the columns
 * are copied into the block's variables by position.
 */
using System.Linq;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.GetDataBlockType)]
    internal sealed class GetDataBlockRenderer : CompoundBlockRendererBase<IGetDataBlock>
    {
        private readonly IFacebookDataAccessor _facebookDataAccessor;
        private readonly IArgumentHelper _argumentHelper;

        public GetDataBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IFacebookDataAccessor facebookDataAccessor, IArgumentHelper argumentHelper)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(facebookDataAccessor, "facebookDataAccessor");
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            _facebookDataAccessor = facebookDataAccessor;
            _argumentHelper = argumentHelper;
        }

        protected override bool Render(IGetDataBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var evaluator = context.GetExtension<IEvaluatorContext>();
            var query = _argumentHelper.GetTextArgumentValue(evaluator, block.Query);

            // The respondent key is passed as it stands, so it may be null or empty here.
            var data = _facebookDataAccessor.GetData(context.Survey.Id, context.RespondentKey, query);

            // The count is stored before any variable is filled, so it is set even if filling a
            // variable fails later.
            _argumentHelper.SetArgumentValue(block, context, block.Count, data.Count);

            var index = 0;
            // Column i goes to the i-th variable, matched by position only. For example, two
            // variables receive columns 0 and 1, and any further columns in the data are ignored.
            foreach (var variable in block.Variables)
            {
                var column = data.GetColumn(index++);
                // Each column is handed over as a sequence of objects, whatever its element type.
                _argumentHelper.SetVariableValue(context, variable, column.Cast<object>());
            }
            return false;
        }
    }
}
