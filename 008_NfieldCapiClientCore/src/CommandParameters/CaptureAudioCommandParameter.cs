/*
 * Carries the survey, interview and question ids, a duration and an action for an audio-capture
 * command; its ToString describes only the survey and interview ids.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    using TordeRia;

    public class CaptureAudioCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public string InterviewId { get; set; }

        public string QuestionId { get; set; }

        public int Duration { get; set; }

        public string Action { get; set; }
        
        public override string ToString()
        {
            return "Survey id: {0}, Interview id: {1}".FormatInvariant(this.SurveyId, this.InterviewId);
        }
    }
}
