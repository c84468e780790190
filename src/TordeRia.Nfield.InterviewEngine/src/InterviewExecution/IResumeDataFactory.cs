/*
 * Factory with one method that returns a new IResumeData instance.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IResumeDataFactory
    {
        IResumeData CreateResumeData();
    }
}
