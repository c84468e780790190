using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Renders a GOTO block
    /// </summary>
    [DataMapRendererDefinition(BlockType.Goto)]
    internal sealed class GotoBlockDataMapRenderer : GotoBlockRenderer
    {
        /// <summary>
        /// Per jump id, records whether the true route ran inside an unreachable scope. The false
        /// route of that same jump reads it.
        /// </summary>
        private readonly Dictionary<string, bool> _unreachable = new Dictionary<string, bool>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GotoBlockDataMapRenderer" /> class.
        /// </summary>
        /// <param name="expressionEvaluator">The ExpressionEvaluator.</param>
        /// <param name="blockFinder">The block finder.</param>
        public GotoBlockDataMapRenderer(IExpressionEvaluator expressionEvaluator, IBlockFinder blockFinder)
            : base(expressionEvaluator, blockFinder)
        {
        }

        /// <summary>
        /// Gets next block to render
        /// </summary>
        /// <param name="block">The current block.</param>
        /// <param name="context">The context.</param>
        /// <param name="fromChild">from child</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The next block</returns>
        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IJumpBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, nameof(context));

            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();

            // Helper function to determine if we are in an if block that is interviewdependent, to determine if we should handle unreachable logic
            bool InInterviewDependentIf() => block.FindTypedParent<IIfBlock>() != null && dataMapBuilder.HasMode(DataMapBuilderMode.InterviewDependentScope);

            // Helper function to determine if we are in an if block testing for a specific category, so that we can handle unreachable logic as well
            bool OnCategory() => block.FindTypedParent<IIfBlock>()?.LineNumber == 0;

            // Find out if the jump location is unconditional, true if it is interviewdependent
            var jumpLocation = GetJumpLocation(block, context);

            // If the jump is interview dependent, don't consider it unconditional. 
            // Conditional jumps should not be tracked in the decision tree (because a conditional jump does not add any value beyond the logic in the respective if condition)
            if (!jumpLocation.IsInterviewDependent && !OnCategory())
            {
                var dataMapDecision = dataMapBuilder.AddOrGetDecision(block.UniqueId());
                // The first visit takes the jump; the second visit falls through. Later visits
                // also fall through.
                if (dataMapDecision.MakeDecision(true))
                {
                    // Mark the decision to track if the true or followed by the false path travesersed this unconfigured option
                    _unreachable[block.UniqueId()] = dataMapBuilder.HasMode(DataMapBuilderMode.UnreachableScope);

                    // Mark as processed, since we won't be generating code for this decision
                    dataMapDecision.MarkAsProcessed();

                    // Make sure to leave the interview dependent scope section
                    dataMapBuilder.RemoveMode(DataMapBuilderMode.InterviewDependentScope);

                    // Fall through to the base implementation to go down the true path
                    return base.NextBlockAsync(block, context, fromChild, cancellationToken);
                }

                // If we are in an interview dependent if, and the previous decision was false, we need to remove the unreachable mode
                bool unreachable;
                // On the fall-through route, reachability is restored only inside an
                // answer-dependent If where the jump was not itself taken in an unreachable scope.
                // Otherwise code after the jump counts as unreachable.
                if (InInterviewDependentIf() && ((!_unreachable.TryGetValue(block.UniqueId(), out unreachable)) || !unreachable))
                {
                    dataMapBuilder.RemoveMode(DataMapBuilderMode.UnreachableScope);
                }
                else
                {
                    dataMapBuilder.AddMode(DataMapBuilderMode.UnreachableScope);
                }
            }

            // The not-taken route, and every untracked jump, continues with the next sibling.
            return Task.FromResult(block.NextSibling);
        }
    }
}
