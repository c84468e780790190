/*
 * Supplies the write steps for copying into question data: clearing the target, adding one code,
 * and setting a text answer. The base class drives the copy itself.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using InterviewExecution;
    using QuickCode;

    [BlockRendererDefinition(BlockType.Copy)]
    internal sealed class CopyBlockRenderer : CopyBlockRendererBase
    {
        public CopyBlockRenderer(IArgumentHelper argumentHelper)
            : base(argumentHelper)
        {
        }

        internal override void InitializeQuestionData(IQuestionData questionData, IChangeHistory changeHistory)
        {
            // Clearing through the change history lets the reset be recorded along with the later
            // writes.
            questionData.Clear(changeHistory);
        }

        internal override void RenderSingleCode(IQuestionData questionData, IChangeHistory changeHistory, int code)
        {
            questionData.AddCode(code, changeHistory);
        }

        internal override void RenderText(IQuestionData questionData, IChangeHistory changeHistory, string text)
        {
            questionData.SetAnswerValue(text, changeHistory, false);
        }
    }
}
