/*
 * Collects changes and undoes them against an execution context.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IChangeHistory
    {
        void Add(IChange change);
        void Undo(IExecutionContext context);
    }
}
