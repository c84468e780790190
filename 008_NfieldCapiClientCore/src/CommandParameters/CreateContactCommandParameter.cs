/*
 * Carries survey, sampling point and address ids plus an optional response code, a start contact
 * date kept as a string and an end-date flag. All are plain auto-properties with no checks, and
 * ToString shows only the three ids.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// CreateContactCommandParameter
    /// </summary>
    public class CreateContactCommandParameter : CommandParameterBase
    {
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }
        public int? ResponseCode { get; set; }
        public string StartContactDate { get; set; }
        public bool SetEndContactDate { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}, Sampling point id: {1}, Address id: {2}".FormatInvariant(SurveyId, SamplingPointId, AddressId);
        }
    }
}
