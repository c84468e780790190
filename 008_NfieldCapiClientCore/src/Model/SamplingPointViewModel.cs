/*
 * List-row data for one sampling point, with an aggregated appointment state.
 */
using System;

namespace Nfield.Capi.Client.Core.Model
{
    public class SamplingPointViewModel
    {
        public string SamplingPointId { get; set; }
        public string Name { get; set; }
        public string WorkPackage { get; set; }
        public DateTime? AggregatedAppointmentDate { get; set; }

        /// <summary>
        /// Appointment whenever an aggregated date is present, otherwise None; the date's value is
        /// never compared.
        /// </summary>
        public InterviewState AggregatedInterviewState
        {
            get
            {
                if (this.AggregatedAppointmentDate.HasValue)
                {
                    return InterviewState.Appointment;
                }

                return InterviewState.None;
            }
        }

        public int NumberOfAddresses { get; set; }
    }
}
