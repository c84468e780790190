/*
 * Describes one change to a repeat instance, whose kind is one of RepeatChangeType's values, None
 * being zero.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal enum RepeatChangeType
    {
        None = 0,
        Activate,
        Order,
        Deactivate
    }

    internal interface IRepeatChange
    {
        RepeatChangeType ChangeType { get; }

        IExecutingBlock RepeatInstance { get; }
    }
}
