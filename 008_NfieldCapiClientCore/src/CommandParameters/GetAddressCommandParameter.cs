/*
 * Carries the survey, sampling point and address ids that identify an address, with no checks;
 * ToString lists them in that order, survey first.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// GetAddressCommandParameter
    /// </summary>
    public class GetAddressCommandParameter : CommandParameterBase
    {
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}, Sampling point id: {1}, Address id: {2}".FormatInvariant(SurveyId, SamplingPointId, AddressId);
        }
    }
}
