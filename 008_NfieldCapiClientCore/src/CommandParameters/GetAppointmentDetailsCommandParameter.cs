/*
 * Carries the survey, sampling point and address ids of an appointment, none checked; ToString
 * lists them survey first and address last.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// GetAppointmentDetailsCommandParameter
    /// </summary>
    public class GetAppointmentDetailsCommandParameter : CommandParameterBase
    {
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }

        public override string ToString()
        {
            return "Survey id: {0}, Sampling point id: {1}, Addr. id: {2}".FormatInvariant(SurveyId, SamplingPointId, AddressId);
        }
    }
}
