/*
 * A navigation target: its URL, a root-page flag and a JSON parameter object that starts empty and
 * cannot be replaced from outside.
 */
using Newtonsoft.Json.Linq;
namespace Nfield.Capi.Client.Core.ClientData
{
    public class NavigationUrl
    {
        public NavigationUrl()
        {
            Params = new JObject();
        }

        public string Url { set; get; }
        public JObject Params { private set; get; }
        public bool IsRootPage { get; set; }
    }
}
