using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinitionAttribute(BlockType.DefaultRenderingDirective)]
    internal sealed class DefaultRenderingDirectiveBlockRenderer : CompoundBlockRendererBase<IDefaultRenderingDirectiveBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public DefaultRenderingDirectiveBlockRenderer(IBlockRendererRegistry blockRendererRegistry,
            IArgumentHelper argumentHelper)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            _argumentHelper = argumentHelper;
        }


        /// <summary>
        /// Evaluates the directive text and registers it as the default for the block's question
        /// type.
        /// </summary>
        protected override bool Render(IDefaultRenderingDirectiveBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            string textValue = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Directive);

            // The registry is fetched from the context on each call because the evaluator context
            // reads it later.
            var renderingDirectivesRegistry = context.GetExtension<IRenderingDirectivesRegistry>(); //we need to ensure that this is not tried cached, since it is used later it the evaluator context
            // The final argument passes false to RegisterDirective.
            renderingDirectivesRegistry.RegisterDirective(block.QuestionType, textValue, false);

         
            
            // Tell the engine to try to execute the block that came after the 
            // current block when NextBlock was called. Returning true will cause NextBlock to be called again.
            return false;
        }
    }
}
