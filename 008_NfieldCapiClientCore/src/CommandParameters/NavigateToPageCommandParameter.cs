/*
 * Carries a page name, a root-page flag, a survey id and a JSON object of parameters, all settable
 * with no checks.
 */
using System.Diagnostics.CodeAnalysis;
using TordeRia;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// NavigateToPageCommandParameter
    /// </summary>
    public class NavigateToPageCommandParameter : CommandParameterBase
    {
        public string Page { get; set; }
        public bool IsRootPage { get; set; }
        public string SurveyId { get; set; }

        /// <summary>
        /// Gets or sets the json parameters.
        /// </summary>
        /// <value>The json parameters.</value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public JObject Parameters { get; set; }

        /// <summary>
        /// Leaves out Parameters, so the JSON payload never appears in this text.
        /// </summary>
        public override string ToString()
        {
            return "Page: {0}, Is root: {1}, Survey id: {2}".FormatInvariant(Page, IsRootPage, SurveyId);
        }
    }
}
