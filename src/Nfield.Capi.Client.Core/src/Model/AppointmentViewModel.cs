/*
 * Address with survey and sampling point context for an appointment list. AddressDetails just
 * returns the inherited Details.
 */
using TordeRia.Nfield;
using System;

namespace Nfield.Capi.Client.Core.Model
{
    public class AppointmentViewModel : AddressRootViewModel
    {
        public string SamplingPointName { get; set; }
        public string SurveyName { get; set; }
        public SurveyType SurveyType { get; set; }
        public DateTime? LastContactDate { get; set; }
        public string AddressDetails { get { return Details; } }
    }
}
