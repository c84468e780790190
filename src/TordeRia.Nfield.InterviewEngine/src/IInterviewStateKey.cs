/*
 * Keys stored state by domain, survey, a numeric survey ETag and the interview id.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public interface IInterviewStateKey
    {
        string DomainId { get; }

        string SurveyId { get; }

        long SurveyETag { get; }

        string InterviewId { get; }
    }
}
