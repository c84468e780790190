/*
 * StringEnumConverter makes JSON use the member names, so renaming a member changes the serialized
 * output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Nfield.Capi.Client.Core.Commands
{
    [JsonConverter(typeof (StringEnumConverter))]
    public enum CommandStatusCode
    {
        Unknown,
        Ok,
        Cancel,
        Error,
        Unauthorized,
    }
}
