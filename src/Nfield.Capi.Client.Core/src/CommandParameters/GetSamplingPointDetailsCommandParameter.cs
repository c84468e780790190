namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameters for the GetSamplingPointDetails command
    /// </summary>
    public class GetSamplingPointDetailsCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Id of the survey
        /// </summary>
        public string SurveyId { get; set; }

        /// <summary>
        /// Id of the sampling point
        /// </summary>
        public string SamplingPointId { get; set; }

        /// <summary>
        /// Survey and sampling point ids are enough to locate the details.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId;
        }
    }
}
