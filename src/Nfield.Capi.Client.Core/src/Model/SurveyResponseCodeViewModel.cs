/*
 * Internal holder for one response code, with three nullable flags that may be left unset.
 */
namespace Nfield.Capi.Client.Core.Model
{
    internal class SurveyResponseCodeViewModel
    {
        public int Code { get; set; }
        public string Description { get; set; }
        public bool? IsDefinite { get; set; }
        public bool? IsSelectable { get; set; }
        public bool? AllowAppointment { get; set; }
        public bool IsDomainResponseCode { get; set; }
    }
}
