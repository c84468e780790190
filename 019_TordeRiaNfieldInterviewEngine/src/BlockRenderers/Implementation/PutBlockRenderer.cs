/*
 * Handles a put block by passing its variable reference and value expression to the argument
 * helper, which sets the variable. It adds nothing to the screen, and it does not call
 * HandleSubBlocks, so child blocks are not rendered here.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
	[BlockRendererDefinition(BlockType.Put)]
	internal sealed class PutBlockRenderer : CompoundBlockRendererBase<IPutBlock>
	{
		public PutBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper)
			: base(blockRendererRegistry)
		{
			Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
			_argumentHelper = argumentHelper;
		}

		protected override bool Render(IPutBlock block, IExecutionContext context)
		{
			Ensure.ArgumentNotNull(block, "block");
			Ensure.ArgumentNotNull(context, "context");
			_argumentHelper.SetVariableValue(context, block.VariableReference, block.ValueExpression);
			return false;
		}

		#region Fields

		private readonly IArgumentHelper _argumentHelper;
		#endregion
	}
}
