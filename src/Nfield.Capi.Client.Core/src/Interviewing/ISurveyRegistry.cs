/*
 * Gets a survey engine object asynchronously by id and a long eTag; the call can be cancelled.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using TordeRia.Nfield.InterviewEngine;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ISurveyRegistry
    {
        Task<ISurvey> GetSurveyAsync(string surveyId, long eTag, CancellationToken cancellationToken);
    }
}
