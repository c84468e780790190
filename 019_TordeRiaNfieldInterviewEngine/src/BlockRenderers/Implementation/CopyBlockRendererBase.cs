using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Shared flow for blocks that write a Source into a Target: the target's data type picks code
    /// or text handling, and subclasses decide what InitializeQuestionData, RenderSingleCode and
    /// RenderText do with the values.
    /// </summary>
    abstract class CopyBlockRendererBase : BlockRendererBase<ICopyBlockBase>
    {
        private readonly IArgumentHelper _argumentHelper;

        protected CopyBlockRendererBase(IArgumentHelper argumentHelper)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");

            _argumentHelper = argumentHelper;
        }

        protected override bool Render(ICopyBlockBase block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // The target might not have been visited in the current run, and to be able to copy to it, we need 
            // to change it to visited.
            IQuestionData questionData = _argumentHelper.GetOrCreateQuestionData(block, context, block.Target);

            IPosition position = context.GetExtension<IPosition>();
            // All changes made by the copy are recorded in the current position's change history.
            IChangeHistory changeHistory = position.Current.ChangeHistory;

            // Only a codes target takes codes; every other data type receives the source evaluated
            // as text.
            if (questionData.DataType == QuestionDataType.Codes)
                RenderCodes(block, context, questionData, changeHistory);
            else
            {
                // anything can be text
                IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
                RenderText(block, evaluatorContext, questionData, changeHistory);
            }
            // Always false: a copy block shows nothing and only changes data.
            return false;
        }

        /// <summary>
        /// Source codes are read before the target is initialized, so a block whose source and
        /// target are the same question still sees the original codes.
        /// </summary>
        private void RenderCodes(ICopyBlockBase block, IExecutionContext context, IQuestionData questionData, IChangeHistory changeHistory)
        {
            // A question source with no data yields an empty list, so only the initialization
            // runs.
            var argumentCodes = _argumentHelper.GetArgumentCodes(block, context, block.Source);
            InitializeQuestionData(questionData, changeHistory);
            foreach (var argumentCode in argumentCodes)
            {
                RenderSingleCode(questionData, changeHistory, argumentCode);
            }
        }

        /// <summary>
        /// Source text is evaluated before the target is initialized, for the same reason as with
        /// codes.
        /// </summary>
        private void RenderText(ICopyBlockBase block, IEvaluatorContext evaluatorContext,  IQuestionData questionData, IChangeHistory changeHistory)
        {
            var text = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.Source);
            InitializeQuestionData(questionData, changeHistory);
            RenderText(questionData, changeHistory, text);
        }

        /// <summary>
        /// Runs once before any value is written; a subclass that replaces rather than adds would
        /// clear the target here.
        /// </summary>
        internal virtual void InitializeQuestionData(IQuestionData questionData, IChangeHistory changeHistory)
        {
            // Deliberately left blank so tests does not have to implement it. 
            // This should really be an abstract method instead. But because the change for this
            // renderer has been so big, we do not want to introduce any new error possibilities in release verrsions.
        }

        /// <summary>
        /// Called once per source code, in source order.
        /// </summary>
        internal virtual void RenderSingleCode(IQuestionData questionData, IChangeHistory changeHistory, int code)
        {
            // Deliberately left blank so tests does not have to implement it. 
            // This should really be an abstract method instead. But because the change for this
            // renderer has been so big, we do not want to introduce any new error possibilities in release verrsions.
        }

        internal virtual void RenderText(IQuestionData questionData, IChangeHistory changeHistory, string text)
        {
            // Deliberately left blank so tests does not have to implement it. 
            // This should really be an abstract method instead. But because the change for this
            // renderer has been so big, we do not want to introduce any new error possibilities in release verrsions.
        }


    }
}
