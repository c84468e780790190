/*
 * Decides, for a control block holder and an answer code, whether that answer item is excluded,
 * with an evaluator context supplied.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IControlHandler
    {
        bool ExcludeThisItem(IControlBlockHolder controlHolder,
                                    string answerCode,
                                    IEvaluatorContext evaluatorContext);
    }
}
