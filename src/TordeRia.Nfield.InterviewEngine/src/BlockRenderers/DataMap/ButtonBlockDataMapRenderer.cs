/*
 * Records a button block in the data map as a category, with the data map builder in button scope
 * from the block's render until its next-block step. RenderAsync turns ButtonScope on, evaluates
 * the text argument and the rounded integer value argument, and adds a But category.
 * NextBlockAsync turns the mode off again before the compound base chooses the next block.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Button)]
    internal sealed class ButtonBlockDataMapRenderer : CompoundBlockRendererBase<IButtonBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public ButtonBlockDataMapRenderer(
            IBlockRendererRegistry blockRendererRegistry,
            IArgumentHelper argumentHelper)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");

            _argumentHelper = argumentHelper;
        }

        protected override Task<bool> RenderAsync(IButtonBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var builder = context.GetExtension<IDataMapBuilder>();

            builder.AddMode(DataMapBuilderMode.ButtonScope);

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            var text = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Text);
            var value = _argumentHelper.GetRoundedIntegerArgumentValue(evaluatorContext, block.Value);
            // Only values of zero or more become categories: a value of 3 adds category 3 with the
            // text, while -1 adds nothing, though button scope is still switched on.
            if (value >= 0)
            {
                builder.AddCategory(value, text, QuestionnaireItemOptions.But);
            }

            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(
            IButtonBlock block,
            IExecutionContext context,
            bool fromChild,
            CancellationToken cancellationToken)
        {
            var builder = context.GetExtension<IDataMapBuilder>();

            // This runs on every call, whether or not the step comes from a child, so the mode set
            // in RenderAsync is removed before the base moves on.
            builder.RemoveMode(DataMapBuilderMode.ButtonScope);

            return base.NextBlockAsync(block, context, fromChild, cancellationToken);
        }
    }
}
