/*
 * One undoable change, reversed against an execution context.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IChange
    {
        void Undo(IExecutionContext context);
    }
}
