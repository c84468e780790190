/*
 * Declares a single check that maps a response block in an execution context to a ControlItemType.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal interface IResponseBlockControl
    {
        ControlItemType ShouldDisplay(IResponseBlock responseBlock, IExecutionContext context);
    }
}
