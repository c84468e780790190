/*
 * Evaluates a block's directive argument as text and writes it to the current segment's rendering
 * directive container. This replaces any earlier value, such as the question-type default set
 * before a question's sub-blocks. Render always returns false.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using QuickCode;
    using StructuredDocuments;

    [BlockRendererDefinition(BlockType.RenderingDirective)]
    internal sealed class RenderingDirectiveBlockRenderer : CompoundBlockRendererBase<IRenderingDirectiveBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public RenderingDirectiveBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");

            _argumentHelper = argumentHelper;
        }

        protected override bool Render(IRenderingDirectiveBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();

            // Block.Directive is an argument expression, so the text is resolved against the
            // evaluator context at run time rather than taken literally.
            string directive = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Directive);

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            screenBuilder.CurrentSegmentBuilder.CurrentRenderingDirectivesContainer.Directive = directive;
            return false;
        }
    }
}
