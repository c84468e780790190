namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameters for the GetSamplingPointList command
    /// </summary>
    public class GetSamplingPointListCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Id of the survey
        /// </summary>
        public string SurveyId { get; set; }

        /// <summary>
        /// The survey id is the only filter for the list.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId;
        }
    }
}
