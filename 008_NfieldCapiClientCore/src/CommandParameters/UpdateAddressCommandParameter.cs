/*
 * Carries the ids that locate an address plus a Details string, all unchecked; ToString lists the
 * ids but leaves Details out.
 */
using System.Diagnostics.CodeAnalysis;
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class UpdateAddressCommandParameter : CommandParameterBase
    {
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }

        public string Details { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}, Addr. id: {1}, Sampling point id: {2}".FormatInvariant(SurveyId, AddressId, SamplingPointId);
        }
    }
}
