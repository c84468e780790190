/*
 * Sign-in result: status, user, domain, session and interviewer identifiers, the default
 * template's hash and size, and a supervisor flag.
 */
namespace Nfield.Capi.Client.Core.ServerData
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    public class SignInData
    {
        /// <summary>
        /// Json.NET writes and reads this status as the enum member name instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SignInStatus Status { get; set; }

        public string UserId { get; set; }

        public string DomainId { get; set; }

        public string SessionId { get; set; }

        public string InterviewerId { get; set; }

        public string DefaultTemplateHash { get; set; }

        public long DefaultTemplateSize { get; set; }

        public bool IsSupervisor { get; set; }
    }
}
