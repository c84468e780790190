/*
 * Entity for a response code defined for a single survey, carrying the same description and
 * nullable flags as ResponseCode plus the survey id.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    using System;
    
    public class SurveyResponseCode
    {
        public string SurveyId { get; set; }
        public long ResponseCode { get; set; }
        public string Description { get; set; }
        public Nullable<bool> IsDefinite { get; set; }
        public Nullable<bool> IsSelectable { get; set; }
        public Nullable<bool> AllowAppointment { get; set; }
    }
}
