/*
 * Carries the survey, interview and question ids and a PhotoQuality setting for a photo capture.
 * ToString lists survey id, interview id and quality, and leaves the question id out.
 */
using Nfield.Capi.Client.Core.Media;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class CapturePhotoCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string InterviewId { get; set; }
        public string QuestionId { get; set; }
        public PhotoQuality PhotoQuality { get; set; }

        public override string ToString()
        {
            return string.Format(
                "Survey id: {0}, Interview Id: {1}, Picture quality: {2}",
                SurveyId, InterviewId, PhotoQuality);
        }
    }
}
