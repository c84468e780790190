/*
 * Declares a single operation that stores answer data under a given interview id.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewAnswerDataStorage
    {
        void StoreData(string interviewId);
    }
}
