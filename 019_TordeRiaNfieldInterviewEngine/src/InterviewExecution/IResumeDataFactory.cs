/*
 * Declares parameterless creation of an IResumeData.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IResumeDataFactory
    {
        IResumeData CreateResumeData();
    }
}
