namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using InterviewExecution;
    using QuickCode;

    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Codes)]
    internal class CodesInputItemRenderer : IQuestionTypeInputItemRenderer
    {
        private readonly IQuestionDataFactory _questionDataFactory;

        public CodesInputItemRenderer(IQuestionDataFactory questionDataFactory)
        {
            Ensure.ArgumentNotNull(questionDataFactory, "questionDataFactory");
            _questionDataFactory = questionDataFactory;
        }

        /// <summary>
        /// Codes questions draw no input items themselves; only their data item is created.
        /// </summary>
        public void RenderInputItems(IQuestionBlock block, Nfield.InterviewEngine.InterviewExecution.IExecutionContext context)
        {
            Unused.Parameters(block, context);
        }

        public void RenderCompoundInputItems(IFormItemBlock block, IFormItemBlock baseBlock, Nfield.InterviewEngine.InterviewExecution.IExecutionContext context)
        {
            Unused.Parameters(block, baseBlock, context);
        }

        public IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple)
        {
            return _questionDataFactory.CreateQuestionDataCodes(id, multiple, recordPosition);
        }
    }
}
