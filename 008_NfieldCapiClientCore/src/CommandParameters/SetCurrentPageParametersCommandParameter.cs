using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// SetCurrentPageParametersCommandParameter
    /// </summary>
    public class SetCurrentPageParametersCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Gets or sets the json parameters.
        /// </summary>
        /// <value>The json parameters.</value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public JObject Parameters { get; set; }
    }
}
