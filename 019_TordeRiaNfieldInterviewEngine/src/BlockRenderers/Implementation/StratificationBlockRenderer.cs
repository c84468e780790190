using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using Newtonsoft.Json.Linq;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Renderer for the stratification block
    /// </summary>
    [BlockRendererDefinition(BlockType.Stratification)]
    internal sealed class StratificationBlockRenderer : JumpBlockRendererBase
    {
        private readonly IQuotaLoader _quotaLoader;
        private readonly IQuotaOvershootCalculator _quotaOvershootCalculator;

        /// <summary>
        /// Initializes a new instance of the <see cref="StratificationBlockRenderer" /> class.
        /// </summary>
        /// <param name="expressionEvaluator">The expression evaluator.</param>
        /// <param name="blockFinder">The block finder.</param>
        /// <param name="quotaLoader">The quota loader.</param>
        /// <param name="quotaOvershootCalculator">The quota overshoot calculator</param>
        public StratificationBlockRenderer(IExpressionEvaluator expressionEvaluator, IBlockFinder blockFinder, IQuotaLoader quotaLoader, IQuotaOvershootCalculator quotaOvershootCalculator)
            : base(expressionEvaluator, blockFinder)
        {
            Ensure.ArgumentNotNull(quotaLoader, "quotaLoader");
            Ensure.ArgumentNotNull(quotaOvershootCalculator, "quotaOvershootCalculator");

            _quotaLoader = quotaLoader;
            _quotaOvershootCalculator = quotaOvershootCalculator;
        }

        /// <summary>
        /// Get the next block when it is time to execute it
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="context">The context.</param>
        /// <param name="fromChild">if set to <c>true</c> if current block was reached from a child block.</param>
        /// <returns>The next block to render</returns>
        protected override IDocumentElement<IBlock> NextBlock(IJumpBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var sampleRecord = context.GetExtension<IInterviewSampleRecord>();
            // The sample record is refreshed before the quotas are loaded so they are checked
            // against current answers.
            sampleRecord.Update();

            var quotas = _quotaLoader.Load(sampleRecord.Record);
            // On overshoot the interview jumps to the block's target, which is validated first.
            if (_quotaOvershootCalculator.HasOvershoot(quotas))
            {
                var target = FindTargetBlock(block, context);
                ValidateTarget(block, target);
                return target;
            }

            // Without overshoot the normal jump logic of the base renderer decides the next block.
            return base.NextBlock(block, context, fromChild);
        }
    }

}
