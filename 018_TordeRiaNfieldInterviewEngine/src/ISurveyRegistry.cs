using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Contains surveys loaded into the interview engine. Given a survey name return a survey instance.
    /// </summary>
    public interface ISurveyRegistry
    {
        /// <summary>
        /// With loadFromCentral the survey may be fetched rather than only taken from the loaded
        /// surveys.
        /// </summary>
        ISurvey GetSurvey(string surveyId, bool loadFromCentral);
        ISurvey GetSurveyFromStartId(string startId);
        void RemoveSurvey(string surveyId);
    }
}
