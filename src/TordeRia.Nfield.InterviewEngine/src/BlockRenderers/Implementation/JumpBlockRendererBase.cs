using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
  internal abstract class JumpBlockRendererBase : BlockRendererBase<IJumpBlock>
  {
    private readonly IExpressionEvaluator _expressionEvaluator;
    private readonly IBlockFinder _blockFinder;

    protected JumpBlockRendererBase(IExpressionEvaluator expressionEvaluator, IBlockFinder blockFinder)
    {
      Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
      Ensure.ArgumentNotNull(blockFinder, "blockFinder");
      
      _expressionEvaluator = expressionEvaluator;
      _blockFinder = blockFinder;
    }

    protected override Task<bool> RenderAsync(IJumpBlock block, IExecutionContext context, CancellationToken cancellationToken)
    {
      return Task.FromResult(false);
    }

    protected IExpressionEvaluatorResult GetJumpLocation(IJumpBlock block, IExecutionContext context)
    {
      Ensure.ArgumentNotNull(block, "block");
      Ensure.ArgumentNotNull(context, "context");

      IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
      IExpressionEvaluatorResult location = _expressionEvaluator.EvaluateArgument(block.Location, evaluatorContext);

      return location;
    }

    /// <summary>
    /// An id result is resolved to a question number through the evaluator context. It must be
    /// positive, or an InvalidOperationException naming the missing id is thrown. Any other result
    /// supplies its QuestionNumber directly.
    /// </summary>
    protected internal IQuestionBlock FindTargetBlock(IJumpBlock block, IExecutionContext context)
    {
      Ensure.ArgumentNotNull(block, "block");
      Ensure.ArgumentNotNull(context, "context");

      int questionNumber = 0;
      IExpressionEvaluatorResult location = GetJumpLocation(block, context);
      IdEvaluatorResult idResult = location as IdEvaluatorResult;
      if (idResult != null)
      {
        IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
        questionNumber = idResult.GetQuestionNumber(evaluatorContext);
        if (questionNumber <= 0)
          throw new InvalidOperationException("Question not found: Q{" + idResult.Id + "}");
      }
      else
      {
        questionNumber = location.QuestionNumber;
      }

      return _blockFinder.FindQuestion(block, questionNumber, null, true);
    }

    /// <summary>
    /// Base levels are compared twice, once for BlockType.Block and once for BlockType.None. A
    /// mismatch in either throws with the jump block's line number, so the jump and its target must
    /// share both levels.
    /// </summary>
    internal void ValidateTarget(IBlock fromBlock, IBlock toBlock)
    {
      bool nonComparableBlock = _blockFinder.GetBaseLevel(fromBlock, BlockType.Block) != _blockFinder.GetBaseLevel(toBlock, BlockType.Block);
      bool nonComparableFilter = _blockFinder.GetBaseLevel(fromBlock, BlockType.None) != _blockFinder.GetBaseLevel(toBlock, BlockType.None);
      if (nonComparableBlock || nonComparableFilter)
      {
        string message = string.Format(CultureInfo.InvariantCulture, "Jump into different block at line {0}", fromBlock.LineNumber);
        throw new InvalidOperationException(message);
      }
    }

    protected IDocumentElement<IBlock> PerformJump(IJumpBlock block, IExecutionContext context)
    {
      IBlock toBlock = FindTargetBlock(block, context);
      // A target directly inside an if block is replaced by that if block, so the jump lands on
      // the conditional rather than inside it. Only one parent level is checked, and validation
      // then uses the replaced block.
      if (toBlock.Parent is IIfBlock)
          toBlock = toBlock.Parent.Element;
      ValidateTarget(block, toBlock);

      return toBlock;
    }
  }
}
