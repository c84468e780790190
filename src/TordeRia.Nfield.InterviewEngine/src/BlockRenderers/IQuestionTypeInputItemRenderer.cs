/*
 * Declares rendering of input items for question blocks, and a cancellable async variant for form
 * item blocks that also takes a base block and a JavaScript expression. It also creates question
 * data from an id, a record field, a question type and a multiple flag.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IQuestionTypeInputItemRenderer
    {
        void RenderInputItems(IQuestionBlock block, IExecutionContext context);

        Task RenderCompoundInputItemsAsync(IFormItemBlock block,
            IFormItemBlock baseBlock,
            IExecutionContext context,
            string javaScriptExpression,
            CancellationToken cancellationToken);

        IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple);
    }
}
