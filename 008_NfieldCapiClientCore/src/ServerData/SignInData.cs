/*
 * Holds the result of a sign-in: a status code, the user, domain, session and interviewer ids, a
 * supervisor flag, and the default template's hash and size.
 */
using Nfield.Capi.Client.Core.CommandStatusCodes;

namespace Nfield.Capi.Client.Core.ServerData
{
    public class SignInData
    {
        public SignInStatusCode Status { get; set; }
        public string UserId { get; set; }
        public string DomainId { get; set; }
        public string SessionId { get; set; }
        public string InterviewerId { get; set; }
        public string DefaultTemplateHash { get; set; }
        public long DefaultTemplateSize { get; set; }
        public bool IsSupervisor { get; set; }
    }
}
