/*
 * Carries the survey, interview and question ids plus the requested PhotoQuality for a
 * photo-capture command; ToString reports the survey id, interview id and quality but leaves out
 * the question id.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    using Nfield.Capi.Client.Core.Media;

    using TordeRia;

    public class CapturePhotoCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public string InterviewId { get; set; }

        public string QuestionId { get; set; }

        public PhotoQuality PhotoQuality { get; set; }
        
        public override string ToString()
        {
            return "Survey id: {0}, Interview Id: {1}, Picture quality: {2}".FormatInvariant(this.SurveyId,
                this.InterviewId, this.PhotoQuality);
        }
    }
}
