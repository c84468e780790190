/*
 * Creates a new interview from a domain, survey, link type, interview id and interviewer, or a
 * continuation of an existing interview by id.
 */
using TordeRia.Nfield;
using TordeRia.Nfield.InterviewEngine;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface IInterviewFactory
    {
        IInterview CreateNew(string domainId, ISurvey survey, SurveyLinkType interviewType, string interviewId, string interviewerId);
        IInterview CreateContinuation(string domainId, ISurvey survey, string interviewId);
    }
}
