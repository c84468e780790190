/*
 * Input item renderer for the undefined and multiple-select-one question types. It renders
 * nothing, and its data item is null.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.Undefined)]
    [QuestionInputItemRendererDefinition(QuickCodeQuestionType.MultipleSelectOne)]
    internal class NullQuestionInputItemRenderer : IQuestionTypeInputItemRenderer
    {
        public void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
            Unused.Parameters(block, context);
        }

        public void RenderCompoundInputItems(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context)
        {
            Unused.Parameters(block, baseBlock, context);
        }

        /// <summary>
        /// FormItemBlockRenderer passes this null result straight to IInterviewQuestionData.Add.
        /// </summary>
        public IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple)
        {
            return null;
        }
    }
}
