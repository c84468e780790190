namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Instantiates an interview for a specified survey.
    /// </summary>
    public interface IInterviewFactory
    {
        /// <summary>
        /// Creates an interview for a specified survey.
        /// </summary>
        /// <param name="surveyId">The survey id for which the interview is created.</param>
        /// <returns>
        /// An interview instance.
        /// </returns>
        IInterview CreateInterview(string surveyId, string respondentKey);

        /// <summary>
        /// Creates an interview started by an interviewer, keyed by interviewer id instead of
        /// respondent key.
        /// </summary>
        IInterview CreateInterviewForInterviewer(string surveyId, string interviewerId);

        /// <summary>
        /// Creates an interview from a start id, which can be resolved to a survey through
        /// ISurveyRegistry.GetSurveyFromStartId.
        /// </summary>
        IInterview CreateInterviewFromStartId(string startId, string respondentKey);

        /// <summary>
        /// Same as the start-id overload, but takes a language instead of a respondent key.
        /// </summary>
        IInterview CreateInterviewFromStartIdAndLanguage(string startId, string language);
    }
}
