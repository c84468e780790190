/*
 * Carries a JSON object of parameters for the current page.
 */
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class SetCurrentPageParametersCommandParameter : CommandParameterBase
    {
      public JObject Parameters { get; set; }
    }
}
