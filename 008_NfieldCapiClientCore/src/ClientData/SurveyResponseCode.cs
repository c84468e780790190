/*
 * Serializable response code definition whose definite, selectable and appointment flags are
 * nullable, so each one may be left unset.
 */
using System;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class SurveyResponseCode
    {
        public int ResponseCode { get; set; }
        public String Description { get; set; }
        public bool? IsDefinite { get; set; }
        public bool? IsSelectable { get; set; }
        public bool? AllowAppointment { get; set; }
    }
}
