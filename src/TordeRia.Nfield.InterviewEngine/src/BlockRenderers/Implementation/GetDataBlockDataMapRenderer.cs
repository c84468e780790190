/*
 * Handles the get-data block for the data-map renderer without calling any external provider. It
 * sets the block's result variable to 0 and gives each output variable
 * Variable.InterviewDependentValues.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
	[DataMapRendererDefinition(BlockType.GetData)]
	internal sealed class GetDataBlockDataMapRenderer : CompoundBlockRendererBase<IGetDataBlock>
	{
		private IArgumentHelper _argumentHelper;

		public GetDataBlockDataMapRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper)
			: base(blockRendererRegistry)
		{
			_argumentHelper = argumentHelper;
		}

		protected override Task<bool> RenderAsync(IGetDataBlock block, IExecutionContext context, CancellationToken cancellationToken)
		{
			// The result gets zero where the executing renderer would store a row count or a
			// negated error code.
			_argumentHelper.SetVariableValue(context, block.Result, new object[] { 0d });

			foreach (var outVariable in block.Variables)
				_argumentHelper.SetVariableValue(context, outVariable, Variable.InterviewDependentValues);

			// Nothing here is awaited, so false is returned as an already completed task.
			return Task.FromResult(false);
		}
	}
}
