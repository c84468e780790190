/*
 * Survey list row with totals and work-package status. Like SamplingPointViewModel, its state is
 * Appointment only when an aggregated appointment date is present.
 */
using System;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Model
{
    public class SurveyViewModel
    {
        public string SurveyId { get; set; }
        public string SurveyName { get; set; }
        /// <summary>
        /// TotalToDo and TotalTarget are plain integers set by the caller.
        /// </summary>
        public int TotalToDo { get; set; }
        public int TotalTarget { get; set; }
        public string WorkPackageStatus { get; set; }
        public SurveyType SurveyType { get; set; }
        public DateTime? AggregatedAppointment { get; set; }
        // Name it consistent with AgregatedAppointment property
        public InterviewState AggregatedInterviewState => AggregatedAppointment == null ? InterviewState.None : InterviewState.Appointment;
    }
}
