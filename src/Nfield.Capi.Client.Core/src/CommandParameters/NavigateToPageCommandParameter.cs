/*
 * Carries a page name, a root-page flag, a survey id and a JSON object of page parameters.
 * ToString reports the first three and leaves the parameters out.
 */
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class NavigateToPageCommandParameter : CommandParameterBase
    {
        public string Page { get; set; }
        public bool IsRootPage { get; set; }
        public string SurveyId { get; set; }

        public JObject Parameters { get; set; }

        public override string ToString()
        {
            return string.Format("Page: {0}, Is root: {1}, Survey id: {2}", Page, IsRootPage, SurveyId);
        }
    }
}
