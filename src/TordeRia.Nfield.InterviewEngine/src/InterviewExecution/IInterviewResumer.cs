/*
 * Resumes an interview asynchronously from IResumeData and can stop the resuming.
 */
using System.Threading;
using System.Threading.Tasks;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewResumer
    {
        Task ResumeAsync(IResumeData resumeData, CancellationToken cancellation);
        void StopResuming();
    }
}
