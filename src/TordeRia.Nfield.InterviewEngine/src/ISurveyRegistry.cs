/*
 * Fetches a survey by its id and an entity tag value.
 */
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine
{
    public interface ISurveyRegistry
    {
        Task<ISurvey> GetSurveyAsync(string surveyId, long eTag);
    }
}
