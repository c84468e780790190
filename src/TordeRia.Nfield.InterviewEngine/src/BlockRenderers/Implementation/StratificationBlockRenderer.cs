/*
 * Decides at a stratification block whether the interview continues normally or jumps. The sample
 * record's variables are updated first. The quota overshoot calculator then checks the interview
 * against the record with expanded multi variables. An overshoot triggers the block's jump through
 * PerformJump; otherwise the base renderer chooses the next block.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using System.Threading.Tasks;
using System.Threading;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Stratification)]
    internal sealed class StratificationBlockRenderer : JumpBlockRendererBase
    {
        private readonly IQuotaOvershootCalculator _quotaOvershootCalculator;

        public StratificationBlockRenderer(InterviewExecution.IExpressionEvaluator expressionEvaluator,
                                           IBlockFinder blockFinder,
                                           IQuotaOvershootCalculator quotaOvershootCalculator) :
            base(expressionEvaluator, blockFinder)
        {
            Ensure.ArgumentNotNull(quotaOvershootCalculator, nameof(quotaOvershootCalculator));
            _quotaOvershootCalculator = quotaOvershootCalculator;
        }

        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(IJumpBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var sampleRecord = context.GetExtension<IInterviewSampleRecord>();
            // This runs before the record is read below, so the calculator sees the updated
            // record.
            sampleRecord.UpdateSampleVariables();

            var stratification = context.GetExtension<IStratificationExtension>();

            (bool hasOvershoot, string lastStratificationRejectionReason)=
                await _quotaOvershootCalculator.HasOvershootAsync(context.Interview, sampleRecord.RecordWithExpandedMultiVariables, cancellationToken);

            // The rejection reason is stored on every pass, even when there is no overshoot, so it
            // reflects the latest check.
            stratification.LastStratificationRejectionReason = lastStratificationRejectionReason;

            if (hasOvershoot)
            {
                return PerformJump(block, context);
            }

            var element = await base.NextBlockAsync(block, context, fromChild, cancellationToken);
            return element;
        }
    }
}
