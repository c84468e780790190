/*
 * Handles a Put block by assigning its value expression to the referenced variable through the
 * argument helper. No screen content is produced and it returns false.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Put)]
    internal class PutBlockRenderer : CompoundBlockRendererBase<IPutBlock>
    {
        /// <summary>
        /// Protected so subclasses can reuse the same helper.
        /// </summary>
        protected IArgumentHelper ArgumentHelper { get; }

        public PutBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper)
            : base(blockRendererRegistry)
        {
            ArgumentHelper = argumentHelper;
        }

        protected override Task<bool> RenderAsync(IPutBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            // Only the assignment runs here; unlike the page renderer, HandleSubBlocksAsync is not
            // called.
            ArgumentHelper.SetVariableValue(context, block.VariableReference, block.ValueExpression);
            return Task.FromResult(false);
        }
    }
}
