/*
 * Holds the current page's parameters as a Newtonsoft JObject.
 */
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Providers
{
    public interface IContextProvider
    {
        JObject CurrentPageParameters { get; set; }
    }
}
