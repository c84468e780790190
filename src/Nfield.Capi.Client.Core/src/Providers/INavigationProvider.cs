/*
 * Builds or opens URLs from a location, optional JObject page parameters, a survey id and a
 * root-page flag. PrepareAndGetNewUrl returns the URL, and the GoToUrl overloads take shorter
 * subsets of the same arguments.
 */
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Providers
{
    public interface INavigationProvider
    {
        string PrepareAndGetNewUrl(string location, JObject pageParameters, string surveyId, bool isRootPage);

        void GoToUrl(string location, JObject pageParameters, string surveyId, bool isRootPage);

        void GoToUrl(string location, JObject pageParameters, string surveyId);

        void GoToUrl(string location, JObject pageParameters);

        void GoToUrl(string location, string surveyId, bool isRootPage);

        void GoToUrl(string location);
    }
}
