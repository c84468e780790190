/*
 * Outcome codes for a command; JSON carries each member's name, and Unknown is the zero value.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Nfield.Capi.Client.Core.Commands
{
    [JsonConverter( typeof( StringEnumConverter ) )]
    public enum CommandStatusCode
    {
        Unknown,
        Ok,
        Cancel,
        ServerError,
        Unauthorized
    }
}
