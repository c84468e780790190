/*
 * Drives an interview: loading a survey, warming up and stopping warm-up, starting, resuming,
 * pausing, continuing and stopping, reporting an error and posting a button with page data. Stop,
 * pause, continue and post return an InterviewResult; the rest return a string.
 */
using TordeRia.Nfield.Interviewing.Contracts.Data;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface IInterviewRunner
    {
        string StartLoadingSurvey(string surveyId);
        string WarmUp(string domainId);
        string StopWarmUp();
        string StartInterview(string surveyId, string interviewerId, string domainId);
        string ResumeInterview(string surveyId, string interviewerId, string domainId);
        InterviewResult StopInterview(string surveyId, string interviewId);
        InterviewResult PauseInterview(string surveyId, string interviewId);
        InterviewResult ContinueInterview(string surveyId, string interviewId);
        string ErrorInterview(string errorMessage);
        InterviewResult Post(string buttonName, InterviewData data);
    }
}
