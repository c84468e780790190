/*
 * Declares a yes-or-no check of an InterviewData value against its constraints.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewDataConstraintValidator
    {
        bool IsValid(InterviewData interviewData);
    }
}
