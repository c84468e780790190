/*
 * Plain data for one appointment: survey, sampling point and address identity and names, plus
 * non-nullable start and end times.
 */
using System;

namespace Nfield.Capi.Client.Core.Model
{
    public class AppointmentViewModel
    {
        public string AddressDetails { get; set; }
        public string SamplingPointName { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyName { get; set; }
        public string AddressId { get; set; }
        public string SurveyId { get; set; }
        public DateTime AppointmentDate { get; set; }
        public DateTime AppointmentEndDate { get; set; }
    }
}
