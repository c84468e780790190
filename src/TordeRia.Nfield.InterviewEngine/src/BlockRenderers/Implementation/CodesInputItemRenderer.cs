/*
 * Input item renderer for Codes questions: it renders no simple or compound input items and only
 * creates codes question data through the factory.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System.Threading;
    using System.Threading.Tasks;

    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Codes)]
    internal class CodesInputItemRenderer : IQuestionTypeInputItemRenderer
    {
        private readonly IQuestionDataFactory _questionDataFactory;

        public CodesInputItemRenderer(IQuestionDataFactory questionDataFactory)
        {
            Ensure.ArgumentNotNull(questionDataFactory, nameof(questionDataFactory));

            _questionDataFactory = questionDataFactory;
        }

        public virtual void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
        }

        public Task RenderCompoundInputItemsAsync(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context, string javaScriptExpression, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple)
        {
            // The questionType argument is not used; the id, the multiple flag and the record
            // position go straight to the factory.
            return _questionDataFactory.CreateQuestionDataCodes(id, multiple, recordPosition);
        }
    }
}
