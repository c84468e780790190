/*
 * Sets the style id used for the text that follows in the current segment. Style definitions, and
 * references outside a text segment, are ignored. Otherwise the reference argument is evaluated
 * and its string form becomes the segment builder's CurrentStyleId, which SimpleTextBlockRenderer
 * compares when deciding whether to start a new content run.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Store style id in variable. New paragraphs (and text continuing after a nested style) will use this style id.
    /// </summary>
    [BlockRendererDefinition(BlockType.TextStyleReference)]
    internal sealed class TextStyleReferenceBlockRenderer : BlockRendererBase<IStyleReferenceBlock>
    {
        private readonly IExpressionEvaluator _expressionEvaluator;

        public TextStyleReferenceBlockRenderer(IExpressionEvaluator expressionEvaluator)
        {
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            _expressionEvaluator = expressionEvaluator;
        }

        protected override Task<bool> RenderAsync(IStyleReferenceBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Definition blocks return without touching the segment's style.
            if (block.IsDefinition)
            {
                return Task.FromResult(false);
            }

            var screenBuilder = context.GetExtension<IScreenBuilder>();

            if (screenBuilder.CurrentSegmentBuilder == null)
            {
                // TextStyleReference outside of text
                return Task.FromResult(false);
            }

            screenBuilder.CurrentSegmentBuilder.CurrentStyleId = DetermineReferenceId(block.StyleReference, context);
            return Task.FromResult(false);
        }

        private string DetermineReferenceId(IArgument styleReference, IExecutionContext context)
        {
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var value = _expressionEvaluator.EvaluateArgument(styleReference, evaluatorContext);
            // The id is the string form of the evaluated value, whatever its type.
            return value.ToString();
        }
    }
}
