using System.Diagnostics.CodeAnalysis;
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// SignInCommandParameter
    /// </summary>
    public class SignInCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether to sign in to app
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "InTo", Justification = "FxCop incorrectly does not recognize that the In belongs to the SignIn")]
        public bool SignInToApp { get; set; }

        public string DomainName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public override string ToString()
        {
            // Only the flag is logged; the domain, the user name and the password never reach the
            // log line.
            return "Sign in to app: {0}".FormatInvariant(SignInToApp);
        }
    }
}
