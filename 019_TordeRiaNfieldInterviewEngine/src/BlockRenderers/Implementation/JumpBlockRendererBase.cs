/*
 * Base for jump renderers: rendering produces nothing by default, and the jump is carried out when
 * the next block is chosen. Helpers resolve a jump's target question and check that the source and
 * target sit at the same segment level.
 */
using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    abstract class JumpBlockRendererBase : BlockRendererBase<IJumpBlock>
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

        /// <summary>
        /// Returns false without touching the context; derived renderers that need a side effect
        /// override this.
        /// </summary>
        protected override bool Render(IJumpBlock block, IExecutionContext context)
        {
            Unused.Parameters(block, context);
            return false;
        }

        protected internal IQuestionBlock FindTargetBlock(IJumpBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
            // The location may be any expression; its numeric result is used as the question
            // number for the block finder.
            var locationExpressionResult = _expressionEvaluator.EvaluateArgument(block.Location, evaluatorContext);

            return _blockFinder.FindQuestion(block, locationExpressionResult.ToDouble(), null, true);
        }

        /// <summary>
        /// Compares the segment base levels that the block finder gives for both blocks. When they
        /// differ, it throws an InvalidOperationException that reports block1's line number.
        /// </summary>
        protected internal void ValidateTarget(IBlock block1, IBlock block2)
        {
            if (_blockFinder.GetBaseLevel(block1, BlockType.Segment) != _blockFinder.GetBaseLevel(block2, BlockType.Segment))
            {
                // We don't support jumps into loops (aside from opentable) right now
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Jump into different block at line {0}", block1.LineNumber));
            }
        }


    }
}
