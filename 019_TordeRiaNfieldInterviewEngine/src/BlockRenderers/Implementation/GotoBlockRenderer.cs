/*
 * Moves the interview to the target of a goto block. The target is resolved and checked with the
 * base jump helpers.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.GotoBlockType)]
    internal sealed class GotoBlockRenderer : JumpBlockRendererBase
    {
        public GotoBlockRenderer(IExpressionEvaluator expressionEvaluator, IBlockFinder blockFinder)
            : base(expressionEvaluator, blockFinder)
        {
        }

        /// <summary>
        /// fromChild is ignored: the jump always resolves to the target, and ValidateTarget is run
        /// on it before it is returned.
        /// </summary>
        protected override StructuredDocuments.IDocumentElement<IBlock> NextBlock(IJumpBlock block, IExecutionContext context, bool fromChild)
        {
            var target = FindTargetBlock(block, context);
            ValidateTarget(block, target);
            return target;
        }
    }
}
