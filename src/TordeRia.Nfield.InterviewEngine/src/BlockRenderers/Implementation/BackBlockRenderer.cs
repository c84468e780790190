/*
 * Renders a back block as a jump to an earlier question: rendering ends any resume in progress and
 * shows nothing. The next block is the target question when it was already visited, and otherwise
 * whatever the base jump logic picks.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
  [BlockRendererDefinition(BlockType.Back)]
  internal sealed class BackBlockRenderer : JumpBlockRendererBase
  {

    public BackBlockRenderer(IExpressionEvaluator expressionEvaluator, IBlockFinder blockFinder)
      : base(expressionEvaluator, blockFinder)
    {
    }

    protected override Task<bool> RenderAsync(IJumpBlock block, IExecutionContext context, CancellationToken cancellationToken)
    {
      Ensure.ArgumentNotNull(context, "context");

      var resumer = context.GetExtension<IInterviewResumer>();
      resumer.StopResuming();
      // False tells the engine nothing was rendered for this block.
      return Task.FromResult(false);
    }

    protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(IJumpBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
    {
      IQuestionBlock target = FindTargetBlock(block, context);

      var position = context.GetExtension<IPosition>();
      // Going back is only possible to a question already in the position history; otherwise the
      // base class handles the jump.
      if (position.HasPreviousQuestion(target.QuestionNumber))
      {
        await position.MoveToPreviousScreenAsync(target.QuestionNumber, cancellationToken);
        return target;
      }

      return await base.NextBlockAsync(block, context, fromChild, cancellationToken);
    }
  }
}
