/*
 * Carries survey and sampling point ids plus address Details. ToString formats only the two ids
 * through StringExtensions.FormatInvariant and leaves Details out.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class CreateAddressCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }

        public string SamplingPointId { get; set; }

        public string Details { get; set; }

        public override string ToString()
        {
            return StringExtensions.FormatInvariant("Survey id: {0}, Sampling point id: {1}", SurveyId, SamplingPointId);
        }
    }
}
