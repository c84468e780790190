/*
 * Restores interview state either from an IStateProvider or, asynchronously, from IResumeData.
 */
using System.Threading;
using System.Threading.Tasks;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewStateRestorer
    {
        void Restore(IStateProvider state);
        Task RestoreAsync(IResumeData resumeData, CancellationToken cancellationToken);
    }
}
