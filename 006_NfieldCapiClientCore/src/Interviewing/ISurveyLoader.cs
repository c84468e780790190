/*
 * Contract to begin loading a survey by id, and to obtain it as an ISurvey.
 */
using TordeRia.Nfield.InterviewEngine;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface ISurveyLoader
    {
        void StartLoadingSurvey(string surveyId);
        ISurvey LoadSurvey(string surveyId);
    }
}
