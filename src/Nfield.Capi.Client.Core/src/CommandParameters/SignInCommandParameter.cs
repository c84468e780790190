/*
 * Carries an app flag, domain, user name and password for signing in. ToString reports only the
 * SignInToApp flag, so the credentials never appear in its text.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class SignInCommandParameter : CommandParameterBase
    {
        public bool SignInToApp { get; set; }
        public string DomainName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public override string ToString()
        {
            return string.Format("Sign in to app: {0}", SignInToApp);
        }
    }
}
