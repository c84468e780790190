/*
 * For each response code, decides whether a control holder includes or excludes an item, and
 * builds a filter string for that code.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IControlHandler
    {
        ControlItemType ExcludeThisItem(IExecutionContext context, IControlBlockHolder controlHolder, IResponseBlock responseBlock, int responseCode);
        string GetFilter(IControlBlockHolder controlHolder, int responseCode, IEvaluatorContext evaluatorContext);
    }
}
