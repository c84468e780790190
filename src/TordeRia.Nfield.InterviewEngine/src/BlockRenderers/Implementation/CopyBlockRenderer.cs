/*
 * Implements the copy-block hooks on a question's data: clearing it, adding one code, or setting a
 * text answer, with each change recorded in the supplied change history.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    [BlockRendererDefinition(BlockType.Copy)]
    internal sealed class CopyBlockRenderer : CopyBlockRendererBase
    {
        public CopyBlockRenderer(IArgumentHelper argumentHelper, IAnswerHelper answerHelper)
            : base(argumentHelper, answerHelper)
        {
        }

        /// <summary>
        /// Any answer already held is discarded rather than merged with the copied values.
        /// </summary>
        internal override void InitializeQuestionData(IQuestionData questionData, IChangeHistory changeHistory)
        {
            questionData.Clear(changeHistory);
        }

        internal override void RenderSingleCode(IQuestionData questionData, IChangeHistory changeHistory, int code)
        {
            questionData.AddCode(code, changeHistory);
        }

        /// <summary>
        /// The text is passed through unchanged as the answer value.
        /// </summary>
        internal override void RenderText(IQuestionData questionData, IChangeHistory changeHistory, string text)
        {
            questionData.SetAnswerValue(text, changeHistory, false);
        }
    }
}
