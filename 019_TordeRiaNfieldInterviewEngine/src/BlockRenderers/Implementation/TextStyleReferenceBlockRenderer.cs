/*
 * Sets the style used for the screen content that follows. Style definitions are passed over. For
 * a style reference, the argument is evaluated and the result, as a string, becomes the screen
 * builder's CurrentStyleId.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.StyleReference)]
    internal sealed class TextStyleReferenceBlockRenderer : BlockRendererBase<IStyleReferenceBlock>
    {
        private readonly IExpressionEvaluator _expressionEvaluator;

        public TextStyleReferenceBlockRenderer(IExpressionEvaluator expressionEvaluator)
        {
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");

            _expressionEvaluator = expressionEvaluator;
        }

        protected override bool Render(IStyleReferenceBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // A definition only declares a style, so it leaves the current style unchanged.
            if (block.IsDefinition)
            {
                return false;
            }

            var screenBuilder = context.GetExtension<IScreenBuilder>();

            screenBuilder.CurrentStyleId = DetermineReferenceId(block.StyleReference, context);

            return false;
        }

        /// <summary>
        /// Evaluates the reference argument in the current evaluator context, with null as the
        /// third argument, and uses the string form of the result as the style id.
        /// </summary>
        private string DetermineReferenceId(IArgument styleReference, IExecutionContext context)
        {
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var result = _expressionEvaluator.EvaluateArgument(styleReference, evaluatorContext, null);
            return result.ToString();
        }
    }
}
