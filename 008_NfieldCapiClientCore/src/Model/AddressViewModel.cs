/*
 * Display data for one address row; the computed properties derive display text and state from the
 * stored fields.
 */
using System;
using System.Globalization;

namespace Nfield.Capi.Client.Core.Model
{
    public class AddressViewModel
    {
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }
        public string Details { get; set; }

        public int? LastResponseCode { get; set; }
        public string LastResponseCodeDescription { get; set; }
        public bool IsInterviewingAllowed { get; set; }
        public bool IsInterviewingResumed { get; set; }

        /// <summary>
        /// Uses a non-blank description first, then the code as text, then a dash. For example, a
        /// blank description with code 12 gives "12", and no description and no code gives "-".
        /// </summary>
        public string DisplayedResponseCode
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.LastResponseCodeDescription))
                {
                    return this.LastResponseCodeDescription;
                }

                if (!this.LastResponseCode.HasValue)
                {
                    return "-";
                }

                return this.LastResponseCode.ToString();
            }
        }

        public DateTime? AppointmentDate { get; set; }

        public DateTime? AppointmentEndDate { get; set; }

        public bool HasAppointmentDate
        {
            get
            {
                return this.AppointmentDate != null;
            }
        }

        public bool HasAppointmentEndDate
        {
            get
            {
                return this.AppointmentEndDate != null;
            }
        }

        /// <summary>
        /// Only the start date is checked, so an end date on its own leaves the state as None.
        /// </summary>
        public InterviewState InterviewState
        {
            get
            {
                if (this.AppointmentDate != null)
                {
                    return InterviewState.Appointment;
                }

                return InterviewState.None;
            }
        }

        public int ListNumber { get; set; }

        /// <summary>
        /// The number is formatted in the invariant culture, so 1234 stays 1234 with no group
        /// separators; the outer current-culture format only inserts that string.
        /// </summary>
        public string ListAddressNumber
        {
           get
           {
                return string.Format(CultureInfo.CurrentCulture, "{0}", this.ListNumber.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
