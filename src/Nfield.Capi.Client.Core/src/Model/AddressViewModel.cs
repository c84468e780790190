/*
 * Address row for display that adds the last contact outcome and interviewing flags, plus derived
 * members read only by serialized JSON.
 */
using TordeRia.Nfield;
using System;
using System.Globalization;

namespace Nfield.Capi.Client.Core.Model
{
    public class AddressViewModel : AddressRootViewModel
    {
        public int? LastResponseCode { get; set; }
        public string LastResponseCodeDescription { get; set; }
        public bool IsInterviewingAllowed { get; set; }
        public bool IsInterviewingResumed { get; set; }

        public string DisplayedResponseCode
        {
            get
            {
                // Prefers the description, then the code in invariant culture, then "-". A null
                // description with code 7 gives "7", and both null gives "-". An empty description
                // is returned as is.
                return LastResponseCodeDescription ?? LastResponseCode?.ToString(CultureInfo.InvariantCulture) ?? "-";
            }
        }

        [Obsolete("Used only in javascript when the object is parsed to json")]
        public bool HasAppointmentDate => AppointmentDate != null;

        /// <summary>
        /// Only two states are produced: Appointment when a date exists, otherwise None.
        /// </summary>
        [Obsolete("Used only in javascript when the object is parsed to json")]
        public InterviewState InterviewState => AppointmentDate == null ? InterviewState.None : InterviewState.Appointment;

        [Obsolete("Used only for javascript when the object is parsed to json")]
        public int ListNumber { get; set; }

        [Obsolete("Used only for javascript when the object is parsed to json")]
        public string ListAddressNumber => $"{ListNumber.ToString(CultureInfo.InvariantCulture)}";
    }
}
