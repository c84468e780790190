/*
 * Renders the input items of one question type, either for a question block or for a compound form
 * item together with its base form item. It also creates the answer data item for an id, record
 * position, question type and multiple flag.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IQuestionTypeInputItemRenderer
    {
        void RenderInputItems(IQuestionBlock block, IExecutionContext context);
        void RenderCompoundInputItems(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context);
        IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple);
    }
}
