/*
 * Creates a new interview asynchronously, with a link type and interviewer id, or synchronously
 * builds a continuation from an existing interview id.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using TordeRia.Nfield;
    using TordeRia.Nfield.InterviewEngine;
    using System.Threading.Tasks;

    public interface IInterviewFactory
    {
        Task<IInterview> CreateNewAsync(string domainId, ISurvey survey, SurveyLinkType interviewType, string interviewId, string interviewerId);

        IInterview CreateContinuation(string domainId, ISurvey survey, string interviewId);
    }
}
