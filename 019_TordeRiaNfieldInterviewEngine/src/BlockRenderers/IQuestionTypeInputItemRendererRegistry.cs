/*
 * Returns the input item renderer registered for a QuickCode question type.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IQuestionTypeInputItemRendererRegistry
    {
        IQuestionTypeInputItemRenderer GetRendererForQuestionType(QuickCode.QuickCodeQuestionType questionType);
    }
}
