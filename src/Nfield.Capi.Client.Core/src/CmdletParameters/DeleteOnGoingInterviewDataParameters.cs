/*
 * Adds unchecked sampling point and address ids to the inherited survey and interview ids.
 */
namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class DeleteOnGoingInterviewDataParameters : SurveyInterviewIdParameters
    {
        public string SamplingPointId { get; set; }

        public string AddressId { get; set; }
    }
}
