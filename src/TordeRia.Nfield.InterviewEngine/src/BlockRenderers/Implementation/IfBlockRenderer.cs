/*
 * Decides whether an if or filter block's children run. On first arrival at a block with at least
 * one child, the block's condition is evaluated with the expression evaluator, and a true result
 * sends execution to the first child. Every other case is handed to the base compound renderer.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
  [BlockRendererDefinition(BlockType.Filter)]
  [BlockRendererDefinition(BlockType.If)]
  internal sealed class IfBlockRenderer : CompoundBlockRendererBase<IIfBlock>
  {
    private readonly IExpressionEvaluator _expressionEvaluator;

    public IfBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IExpressionEvaluator expressionEvaluator)
      : base(blockRendererRegistry)
    {
      Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");

      _expressionEvaluator = expressionEvaluator;
    }

    /// <summary>
    /// Returns false without building any screen content, because this block only steers which
    /// block runs next.
    /// </summary>
    protected override Task<bool> RenderAsync(IIfBlock block, IExecutionContext context, CancellationToken cancellationToken)
    {
      return Task.FromResult(false);
    }

    protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IIfBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
    {
      Ensure.ArgumentNotNull(block, "block");
      Ensure.ArgumentNotNull(context, "context");

      // The condition is evaluated only on entry, not when control comes back from a child, so a
      // finished child cannot re-enter the branch. A block with no children skips evaluation
      // entirely.
      if (!fromChild && block.FirstChild != null)
      {
        IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
        IExpressionEvaluatorResult conditionResult = _expressionEvaluator.EvaluateArgument(block.Condition, evaluatorContext);
        if (conditionResult.ToBoolean())
        {
          return Task.FromResult(block.FirstChild);
        }
      }
      return base.NextBlockAsync(block, context, fromChild, cancellationToken);
    }
  }
}
