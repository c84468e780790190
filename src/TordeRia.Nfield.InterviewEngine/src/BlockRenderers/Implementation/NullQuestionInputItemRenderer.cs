/*
 * Input-item renderer registered for Form and None question types that draws nothing. Both render
 * methods return at once, and CreateDataItem yields null, so these types get no input control and
 * no answer data item from here.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Form)]
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.None)]
    internal class NullQuestionInputItemRenderer : IQuestionTypeInputItemRenderer
    {
        public void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
        }

        public Task RenderCompoundInputItemsAsync(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context, string javaScriptExpression, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple)
        {
            // Callers receive null as the data item for Form and None questions and must handle
            // that.
            return null;
        }
    }
}
