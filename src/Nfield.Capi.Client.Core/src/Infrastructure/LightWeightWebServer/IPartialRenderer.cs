/*
 * Renders a file for a request URL, with an optional JToken model that defaults to null.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using Newtonsoft.Json.Linq;
    using System;

    interface IPartialRenderer
    {
        string Render(Uri requestUrl, string filePath, JToken model = null);
    }
}
