using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Command parameter for checking if application can access user's location
    /// </summary>
    public class IsLocationAccessEnabledCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Gets or sets survey id.
        /// </summary>
        /// <value>Survey id.</value>
        public string SurveyId { get; set; }

        /// <summary>
        /// Return a string indicating current state of the of the instance.
        /// </summary>
        /// <returns>A string indicating current state of the of the instance.</returns>
        public override string ToString()
        {
            // The log line starts in lower case, unlike most sibling parameters, so searches on
            // "Survey id" miss it.
            return "survey id: {0}".FormatInvariant(this.SurveyId);
        }
    }
}
