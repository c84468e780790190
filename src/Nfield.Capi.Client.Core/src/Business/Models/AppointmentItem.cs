/*
 * Mutable appointment record. Unlike AddressItem its dates are non-nullable, so an unset date is
 * DateTime.MinValue.
 */
using System;

namespace Nfield.Capi.Client.Core.Business.Models
{
    public class AppointmentItem
    {
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }
        public DateTime AppointmentDate { get; set; }
        public DateTime AppointmentEndDate { get; set; }
    }
}
