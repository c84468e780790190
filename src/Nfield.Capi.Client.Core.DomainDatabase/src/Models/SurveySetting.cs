/*
 * Entity storing one named setting of a survey as a string value.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    public class SurveySetting
    {
        public string SurveyId { get; set; }
        public string Setting { get; set; }
        public string Value { get; set; }
    }
}
