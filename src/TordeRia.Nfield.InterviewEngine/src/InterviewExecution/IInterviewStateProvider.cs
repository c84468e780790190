
/*
 * Gives a save operation the interview id, state provider, resume data and metadata it needs.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewStateProvider
    {
        string InterviewId { get; }
        IStateProvider StateProvider { get;  }
        IResumeData ResumeData { get; }
        InterviewStateMetadata Metadata { get; }
    }
}
