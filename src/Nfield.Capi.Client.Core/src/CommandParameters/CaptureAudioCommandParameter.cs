namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameters for recording or playing audio on one question of an interview.
    /// </summary>
    public class CaptureAudioCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string InterviewId { get; set; }
        public string QuestionId { get; set; }

        /// <summary>
        /// The duration of the audiocapture in seconds
        /// </summary>
        public int Duration { get; set; }
        /// <summary>
        /// The action to perform, 'capture' or 'play'
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Leaves out QuestionId, Duration and Action, so log lines show only survey and interview.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Interview id: " + InterviewId;
        }

    }
}
