/*
 * Entity for one audit step of an interview: the question, the navigation action, elapsed time,
 * location and versions.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    public class SurveyAuditLog
    {
        public string SurveyId { get; set; }
        public string InterviewId { get; set; }
        public string QuestionId { get; set; }
        public long SequentialOrder { get; set; }
        public double ElapsedTime { get; set; }
        public string NavigationAction { get; set; }
        public string QuestionType { get; set; }
        /// <summary>
        /// Kept as a string, not a DateTime, so its format is not checked here.
        /// </summary>
        public string ActionDateTime { get; set; }
        public string QuestionVariable { get; set; }
        public string Location { get; set; }
        public string Versions { get; set; }
    }
}
