/*
 * Plain entity for a contact record that links an address, sampling point, survey and interviewer,
 * and records when the contact and the interview started and ended.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    using System;
    
    public class Contact
    {
        public string ContactId { get; set; }
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }
        public string InterviewerId { get; set; }
        /// <summary>
        /// This is the one required date; the end date and both interview dates are nullable, so
        /// they may stay null while the others are set.
        /// </summary>
        public System.DateTime StartContactDate { get; set; }
        /// <summary>
        /// Each Local date is a string kept beside its DateTime counterpart, so nothing here parses
        /// it or checks it against that value.
        /// </summary>
        public string LocalStartContactDate { get; set; }
        public string StartContactLocation { get; set; }
        public Nullable<System.DateTime> EndContactDate { get; set; }
        public string LocalEndContactDate { get; set; }
        public Nullable<System.DateTime> StartInterviewDate { get; set; }
        public string LocalStartInterviewDate { get; set; }
        public Nullable<System.DateTime> EndInterviewDate { get; set; }
        public string LocalEndInterviewDate { get; set; }
        public Nullable<long> ResponseCode { get; set; }
        public bool IsFinal { get; set; }
    
        /// <summary>
        /// Virtual so Entity Framework Core can lazy-load it when proxies are enabled; despite the
        /// plural name it holds a single Address.
        /// </summary>
        public virtual Address Addresses { get; set; }
    }
}
