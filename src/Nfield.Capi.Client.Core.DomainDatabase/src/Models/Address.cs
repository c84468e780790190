/*
 * Describes one row of the Address table, keyed by AddressId, SamplingPointId and SurveyId, with
 * navigation to its SamplingPoint and to its Contacts.
 */
using System;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    public class Address
    {
        public Address()
        {
            // Contacts starts as an empty set, so contacts can be added to a new Address without a
            // null check.
            Contacts = new HashSet<Contact>();
        }

        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }
        public string Details { get; set; }
        public DateTime? AddedDate { get; set; }
        public DateTime? LastContactDate { get; set; }
        public DateTime? AppointmentDate { get; set; }
        public string LocalAppointmentDate { get; set; }
        public DateTime? AppointmentEndDate { get; set; }
        public string LocalAppointmentEndDate { get; set; }
        public string SampleData { get; set; }

        /// <summary>
        /// Loaded through the foreign key pair (SamplingPointId, SurveyId) declared in the context.
        /// </summary>
        public virtual SamplingPoint SamplingPoints { get; set; }
        public virtual ICollection<Contact> Contacts { get; set; }
    }
}
