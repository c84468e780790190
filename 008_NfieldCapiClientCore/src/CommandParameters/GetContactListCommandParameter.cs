/*
 * Carries survey, address and sampling point ids with no checks. Its ToString orders them survey,
 * address, sampling point, unlike GetAddressCommandParameter, which puts the sampling point before
 * the address.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// GetContactListCommandParameter
    /// </summary>
    public class GetContactListCommandParameter : CommandParameterBase
    {
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}, Addr. id: {1}, Sampling point id: {2}".FormatInvariant(SurveyId, AddressId, SamplingPointId);
        }
    }
}
