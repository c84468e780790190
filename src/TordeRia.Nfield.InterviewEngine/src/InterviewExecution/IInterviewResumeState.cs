/*
 * Two settable flags that tell apart a resume in progress from one that has completed.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewResumeState
    {
        bool IsResuming { get; set;}
        bool IsResumed { get; set; }
    }
}
