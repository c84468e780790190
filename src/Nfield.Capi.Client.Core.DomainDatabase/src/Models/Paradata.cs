/*
 * Entity holding one paradata entry for an interview as a type name and a string value.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    using System;
    
    public class Paradata
    {
        public string SurveyId { get; set; }
        public string InterviewId { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
