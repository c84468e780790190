/*
 * Shared address fields that AddressViewModel and AppointmentViewModel inherit; derived states
 * treat a null AppointmentDate as no appointment.
 */
using TordeRia.Nfield;
using System;

namespace Nfield.Capi.Client.Core.Model
{
    public class AddressRootViewModel
    {
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }
        public string SurveyId { get; set; }
        public DateTime? AppointmentDate { get; set; }
        public DateTime? AppointmentEndDate { get; set; }
        public string Details { get; set; }
    }
}
