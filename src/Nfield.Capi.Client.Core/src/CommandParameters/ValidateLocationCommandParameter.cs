using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameter for ValidateLocation command
    /// </summary>
    public class ValidateLocationCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// The id of the current survey
        /// </summary>
        public string SurveyId { get; set; }

        /// <summary>
        /// The id of the current interview
        /// </summary>
        public string InterviewId { get; set; }

        /// <summary>
        /// The recorded best gps coordinates
        /// </summary>
        public JObject BestLocation { get; set; }

        /// <summary>
        /// The recorded last gps coordinates
        /// </summary>
        public JObject LastLocation { get; set; }

        /// <summary>
        /// The location objects are left out, so the log never holds coordinates.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Interview id: " + InterviewId;
        }
    }
}
