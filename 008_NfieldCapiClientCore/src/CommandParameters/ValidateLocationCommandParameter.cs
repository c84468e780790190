using TordeRia;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// ValidateLocationCommandParameter
    /// </summary>
    public class ValidateLocationCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string InterviewId { get; set; }

        /// <summary>
        /// Gets or sets the best location.
        /// </summary>
        /// <value>The best location.</value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public JObject BestLocation { get; set; }

        /// <summary>
        /// Gets or sets the last location.
        /// </summary>
        /// <value>The last location.</value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public JObject LastLocation { get; set; }

        /// <summary>
        /// Return a string indicating current state of the of the instance of ValidateLocationCommandParameter.
        /// </summary>
        /// <returns>A string indicating current state of the of the instance of ValidateLocationCommandParameter.</returns>
        public override string ToString()
        {
            // Neither location object is logged; only the two ids appear.
            return "Survey id: {0}, Interview id: {1}".FormatInvariant(this.SurveyId, this.InterviewId);
        }
    }
}
