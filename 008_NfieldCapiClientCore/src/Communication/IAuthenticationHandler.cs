/*
 * Authenticates a user for a domain against the local app, the server, or either as chosen by a
 * flag, returning an AuthenticationResult; it can also invalidate a local user or mark one for
 * forced server sync.
 */
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Communication
{
    public interface IAuthenticationHandler
    {
        [SuppressMessage( "Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "InTo",
            Justification = "SignIn ToApp" )]
        AuthenticationResult Authenticate( string domainName, string userName, string password, bool signInToLocalApp );

        AuthenticationResult AuthenticateToLocalApp( string domainName, string userName, string password );

        /// <summary>
        /// forcedServerAuthentication defaults to false, and that default is written into each call
        /// site at compile time.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed" )]
        AuthenticationResult AuthenticateToServer(string domainName, string userName, string password, bool forcedServerAuthentication = false);

        void InvalidateLocalUser( User user );
        void MarkForceServerSync(User user);
    }
}
