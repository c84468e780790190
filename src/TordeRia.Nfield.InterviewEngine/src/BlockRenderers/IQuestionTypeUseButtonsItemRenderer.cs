/*
 * Mirrors the members of IQuestionTypeInputItemRenderer for use-buttons items. The difference is
 * in CreateDataItem, which takes only an id and a record field, with no question type or multiple
 * flag.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IQuestionTypeUseButtonsItemRenderer
    {
        void RenderInputItems(IQuestionBlock block, IExecutionContext context);

        Task RenderCompoundInputItemsAsync(IFormItemBlock block,
            IFormItemBlock baseBlock, 
            IExecutionContext context,
            string javaScriptExpression,
            CancellationToken cancellationToken);

        IQuestionData CreateDataItem(string id, IField recordPosition);
    }
}
