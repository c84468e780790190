/*
 * Declares resuming an interview from IResumeData into a Screen, with a flag that reports resuming
 * and a call that stops it.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewResumer
    {
        Screen Resume(IResumeData resumeData);
        bool IsResuming { get; }
        void StopResuming();
    }
}
