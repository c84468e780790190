/*
 * Counts the codes held in the source question's data and stores that number in the destination
 * argument. For example, a source with three codes writes 3.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using InterviewExecution;
    using QuickCode;

    [BlockRendererDefinition(BlockType.Count)]
    internal sealed class CountBlockRenderer : BlockRendererBase<ICountBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        public CountBlockRenderer(IArgumentHelper argumentHelper)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            _argumentHelper = argumentHelper;
        }

        protected override bool Render(ICountBlock block, Nfield.InterviewEngine.InterviewExecution.IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");
            var count = this.GetCodesCount(block, context, block.Source);
            _argumentHelper.SetArgumentValue(block, context, block.Destination, count);
            return false;
        }

        /// <summary>
        /// Gives 0 when no question data is found for the argument, so the destination is always
        /// set.
        /// </summary>
        private int GetCodesCount(IBlock block, Nfield.InterviewEngine.InterviewExecution.IExecutionContext context, IQuestionNumberArgument questionNumber)
        {
            var questionData = _argumentHelper.GetQuestionData(block, context, questionNumber);
            if (questionData != null)
            {
                return questionData.Count;
            }

            return 0;
        }
    }
}
