/*
 * Renders a file to a string for a request URL, with an optional JSON model.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal interface IPartialRenderer
    {
        string Render(Uri requestUrl, string filePath, JToken model = null);
    }
}
