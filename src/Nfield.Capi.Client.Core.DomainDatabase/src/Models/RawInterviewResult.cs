/*
 * Entity storing raw interview data as a string, with a numeric id, interviewer and log time.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    using System;
    
    public class RawInterviewResult
    {
        public long RawInterviewResultId { get; set; }
        public string InterviewerId { get; set; }
        public System.DateTime LogTime { get; set; }
        public string Data { get; set; }
    }
}
