/*
 * Runs a recorder action at a position and length with a string argument, and undoes one given an
 * action string.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface ISoundRecorder
    {
        Task ExecuteAsync(int position, int length, string argument, CancellationToken cancellationToken);
        Task UndoExecuteAsync(int position, int length, string action, CancellationToken cancellationToken);
    }
}
