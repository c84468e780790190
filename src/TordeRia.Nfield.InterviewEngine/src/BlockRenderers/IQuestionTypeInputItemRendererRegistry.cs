/*
 * Declares the lookup that yields the input-item renderer for a QuickCode question type.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    interface IQuestionTypeInputItemRendererRegistry
    {
        IQuestionTypeInputItemRenderer GetRendererForQuestionType(QuickCodeQuestionType questionType);
    }
}
