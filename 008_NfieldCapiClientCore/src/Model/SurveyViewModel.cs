/*
 * List-row data for one survey, with its to-do and target totals and an aggregated appointment.
 */
using System;

namespace Nfield.Capi.Client.Core.Model
{
    public class SurveyViewModel
    {
        public string SurveyId { get; set; }

        public string SurveyName { get; set; }

        public int TotalToDo { get; set; }

        public int TotalTarget { get; set; }

        public string WorkPackageStatus { get; set; }

        public DateTime? AggregatedAppointment { get; set; }

        /// <summary>
        /// Reports Appointment whenever an aggregated appointment is present, whatever its date;
        /// otherwise None.
        /// </summary>
        public InterviewState AggregatedInterviewState
        {
            get
            {
                if (this.AggregatedAppointment.HasValue)
                {
                    return InterviewState.Appointment;
                }

                return InterviewState.None;
            }
        }
    }
}
