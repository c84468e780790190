/*
 * Summary row for a sampling point. Its state is Appointment when an aggregated appointment date
 * exists and None otherwise.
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
        public InterviewState AggregatedInterviewState => AggregatedAppointmentDate == null ? InterviewState.None : InterviewState.Appointment;
        public int NumberOfAddresses { get; set; }
    }
}
