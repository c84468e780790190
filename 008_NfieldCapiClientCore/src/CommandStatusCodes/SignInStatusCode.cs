/*
 * Sign-in outcomes for server and local app authentication; the converter makes JSON carry each
 * member's name instead of its number, so renaming a member changes the serialized text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Nfield.Capi.Client.Core.CommandStatusCodes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SignInStatusCode
    {
        UnsuccessfulServerAuthentication,
        SuccessfulServerAuthentication,
        VersionTooLow,
        UnsuccessfulAppAuthentication,
        SuccessfulAppAuthentication,
        RetryOnServer,
        ForcedServerAuthentication,
        DomainInactive
    }
}
