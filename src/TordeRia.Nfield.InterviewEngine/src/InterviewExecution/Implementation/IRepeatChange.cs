/*
 * Defines the two things a repeat change reports: whether it activates or deactivates, and which
 * repeat instance it concerns.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal interface IRepeatChange
    {
        RepeatChangeType ChangeType { get; }
        IExecutingBlock RepeatInstance { get; }
    }
}
