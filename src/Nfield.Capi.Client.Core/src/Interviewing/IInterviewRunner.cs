/*
 * Drives the interview lifecycle by survey and interview ids. Loading, warm-up, start, resume and
 * error calls return strings. Stop, pause, discard, continue and Post return a contract
 * InterviewResult, and Post sends a button name with contract InterviewData.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using InterviewData = TordeRia.Nfield.Interviewing.Contracts.Data.InterviewData;
    using InterviewResult = TordeRia.Nfield.Interviewing.Contracts.Data.InterviewResult;

    public interface IInterviewRunner
    {
        string StartLoadingSurvey(string surveyId);

        string WarmUp(string domainId);

        string StopWarmUp();

        string StartInterview(string surveyId, string interviewerId, string domainId);

        string ResumeInterview(string surveyId, string interviewerId, string domainId);

        InterviewResult StopInterview(string surveyId, string interviewId);

        InterviewResult PauseInterview(string surveyId, string interviewId);

        InterviewResult DiscardInterview(string surveyId, string interviewId);

        InterviewResult ContinueInterview(string surveyId, string interviewId);

        string ErrorInterview(string errorMessage);

        InterviewResult Post(string buttonName, InterviewData data);
    }
}
