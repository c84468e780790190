/*
 * Handles both plain and logical if blocks. Render does nothing; the branch is decided in
 * NextBlock, when the interview asks where to go after the block.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.StructuredDocuments;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.IfBlockType)]
    [BlockRendererDefinition(BlockType.LogicalIfBlockType)]
    internal sealed class IfBlockRenderer : CompoundBlockRendererBase<IIfBlock>
    {
        private readonly IExpressionEvaluator _expressionEvaluator;

        public IfBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IExpressionEvaluator expressionEvaluator)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            _expressionEvaluator = expressionEvaluator;
        }

        protected override bool Render(IIfBlock block, IExecutionContext context)
        {
            Unused.Parameters(block, context);
            return false;
        }
        
        /// <summary>
        /// The condition is evaluated only on first entry (fromChild false) and only when the body
        /// has children. A true result enters the first child. A false result, an empty body, or a
        /// return from a child all go through the base step.
        /// </summary>
        protected override IDocumentElement<IBlock> NextBlock(IIfBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            if (fromChild == false && block.FirstChild != null)
            {
                var evaluator = context.GetExtension<IEvaluatorContext>();
                // The condition is evaluated against the current evaluator context, so earlier
                // answers decide the branch each time the block is reached.
                var result = _expressionEvaluator.EvaluateArgument(block.ExpressionArgument, evaluator);
                if (result.ToBoolean())
                {
                    return block.FirstChild;
                }
            }
            return base.NextBlock(block, context, fromChild);
        }
    }
}
