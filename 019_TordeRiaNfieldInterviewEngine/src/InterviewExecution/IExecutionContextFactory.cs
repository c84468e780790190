/*
 * Declares creation of an IExecutionContext from a respondent key, a survey and an interviewer id.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExecutionContextFactory
    {
        IExecutionContext CreateContext(string respondentKey, ISurvey survey, string interviewerId);
    }
}
