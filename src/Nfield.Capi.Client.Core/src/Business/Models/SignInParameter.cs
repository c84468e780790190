/*
 * Carries the sign-in choice and credentials. ToString shows only the SignInToApp flag, so logging
 * it leaves the domain, user name and password out.
 */
namespace Nfield.Capi.Client.Core.Business.Models
{
    public class SignInParameter
    {
        public bool SignInToApp { get; set; }
        public string DomainName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public override string ToString()
        {
            return $"Sign in to app: {SignInToApp}";
        }
    }
}
