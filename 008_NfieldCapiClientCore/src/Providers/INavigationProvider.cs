/*
 * Contract for navigating to a location, with or without a JObject of page parameters.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Providers
{
    public interface INavigationProvider
    {
        /// <summary>
        /// surveyId defaults to null and isRootPage to false. A null literal as the second argument
        /// matches both the JObject and string overloads, so the call is ambiguous unless it is
        /// cast.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "For now we only support languages that support default parameters")]
        void GoToUrl(string location, JObject pageParameters, string surveyId = null, bool isRootPage = false);

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "For now we only support languages that support default parameters")]
        void GoToUrl(string location, string surveyId = null, bool isRootPage = false);
    }
}
