using System;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.ClientData
{
    /// <summary>
    /// Represents a contact (an attempt to get an interview on an address). It is like an entity class not just a pure dataclass.
    /// </summary>
    [Serializable]
    public class Contact
    {
        public string AddressId { get; set; }

        public string SamplingPointId { get; set; }

        public string SurveyId { get; set; }

        public string ContactId { get; set; }

        public string InterviewerId { get; set; }

        public DateTime StartContactDate { get; set; }

        /// <summary>
        /// The Local* strings are stored separately from the matching DateTime values, so they can
        /// disagree.
        /// </summary>
        public string LocalStartContactDate { get; set; }

        public JObject StartContactLocation { get; set; }

        public DateTime? StartInterviewDate { get; set; }

        public string LocalStartInterviewDate { get; set; }

        public DateTime? EndInterviewDate { get; set; }

        public string LocalEndInterviewDate { get; set; }

        public DateTime? EndContactDate { get; set; }

        public string LocalEndContactDate { get; set; }

        /// <summary>
        /// This stays null until a response code is recorded.
        /// </summary>
        public int? ResponseCode { get; set; }

        /// <summary>
        /// IsFinal marks whether this contact ends the work on the address.
        /// </summary>
        public bool IsFinal { get; set; }
    }
}
