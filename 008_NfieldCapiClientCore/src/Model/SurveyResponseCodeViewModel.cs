/*
 * Describes one response code; a null IsDefinite or AllowAppointment leaves that flag unset.
 */
namespace Nfield.Capi.Client.Core.Model
{
    internal class SurveyResponseCodeViewModel
    {
        public int Code { get; set; }

        public string Description { get; set; }
        public bool? IsDefinite { get; set; }
        public bool IsSelectable { get; set; }
        public bool? AllowAppointment { get; set; }
        public bool IsDomainResponseCode { get; set; }
    }
}
