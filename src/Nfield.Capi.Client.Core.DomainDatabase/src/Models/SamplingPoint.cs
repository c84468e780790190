/*
 * Entity for a sampling point in a survey, with its fieldwork office, interviewer, quota, image
 * file name, interview counters and the addresses that belong to it.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    using System;
    using System.Collections.Generic;
    
    public class SamplingPoint
    {
        /// <summary>
        /// Starts Addresses as an empty HashSet so code can add to a new instance without first
        /// checking for null.
        /// </summary>
        public SamplingPoint()
        {
            this.Addresses = new HashSet<Address>();
        }
    
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string FieldworkOfficeId { get; set; }
        public string FieldworkOfficeName { get; set; }
        public string InterviewerId { get; set; }
        public string Quota { get; set; }
        public string ImageFileName { get; set; }
        /// <summary>
        /// These counters are nullable, so a missing count stays null rather than becoming zero.
        /// </summary>
        public Nullable<long> SuccessfulCount { get; set; }
        public Nullable<long> UnsuccessfulCount { get; set; }
        public Nullable<long> TestInterviews { get; set; }
        public Nullable<long> DroppedOutInterviews { get; set; }
        public Nullable<long> AssignedInterviewerCount { get; set; }
    
        public virtual ICollection<Address> Addresses { get; set; }
    }
}
