/*
 * The kinds of repeat change: deactivate, activate and order.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    enum RepeatChangeType
    {
        Deactivate,
        Activate,
        Order,
    }
}
