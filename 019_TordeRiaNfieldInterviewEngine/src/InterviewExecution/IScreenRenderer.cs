/*
 * Declares producing a Screen from the current position, by moving back or by moving forward, and
 * exposes the current block.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IScreenRenderer
    {
        Screen RenderScreenFromCurrent();
        Screen RenderScreenByMovingBack();
        Screen RenderScreenByMovingForward();
        IBlock CurrentBlock { get; }
    }

}
