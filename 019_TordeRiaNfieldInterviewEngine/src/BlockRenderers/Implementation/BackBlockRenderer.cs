/*
 * Renders a back jump. Rendering stops any resume in progress. When the position history holds the
 * target question, the position moves back to that screen and the target becomes the next block;
 * otherwise flow goes on to the next sibling.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Back)]
    sealed class BackBlockRenderer : JumpBlockRendererBase
    {
        public BackBlockRenderer(IExpressionEvaluator expressionEvaluator, IBlockFinder blockFinder)
            : base(expressionEvaluator, blockFinder)
        {
        }

        protected override bool Render(IJumpBlock block, IExecutionContext context)
        {
            Unused.Parameter(block);
            Ensure.ArgumentNotNull(context, "context");

            IInterviewResumer interviewResumer = context.GetExtension<IInterviewResumer>();
            interviewResumer.StopResuming();

            return false;
        }

        protected override IDocumentElement<IBlock> NextBlock(IJumpBlock block, IExecutionContext context, bool fromChild)
        {
            IQuestionBlock target = FindTargetBlock(block, context); 

            // Move back to the requested question.
            IPosition position = context.GetExtension<IPosition>();
            // If the target was not asked earlier, the position is left alone and the base rule
            // returns the block's next sibling.
            if (position.HasPreviousQuestion(target.QuestionNumber))
            {
                position.MoveToPreviousScreen(target.QuestionNumber);
                return target;
            }
            return base.NextBlock(block, context, fromChild);
        }
    }
}
