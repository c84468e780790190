/*
 * Holds one address's ids (survey, sampling point, address), free-text details, the date it was
 * added, an optional appointment window and last-contact date, and a list of name/value sample
 * pairs; it is serializable and has no behaviour or checks of its own.
 */
using System;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.ClientData
{
    /// <summary>
    /// Represents an address. It is like an entity class not just pure dataclass.
    /// </summary>
    [Serializable]
    public class Address
    {
        public string SurveyId { get; set; }

        public string SamplingPointId { get; set; }

        public string AddressId { get; set; }

        public string Details { get; set; }

        public DateTime AddedDate { get; set; }

        public DateTime? AppointmentDate { get; set; }
        /// <summary>
        /// Kept as a string beside the nullable DateTime above; nothing here keeps the two in step.
        /// </summary>
        public string LocalAppointmentDate { get; set; }

        public DateTime? AppointmentEndDate { get; set; }

        public string LocalAppointmentEndDate { get; set; }

        public DateTime? LastContactDate { get; set; }

        public IEnumerable<AddressSampleData> SampleData { get; set; }
    }

    /// <summary>
    /// One named sample value for an address; Name and Value are plain strings with no checks.
    /// </summary>
    public class AddressSampleData
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
