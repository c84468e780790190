namespace Nfield.Capi.Client.Core.Communication
{
    using System.Threading.Tasks;

    using Nfield.Capi.Client.Core.Infrastructure;

    /// <summary>
    /// Result of a sign-in attempt. The ErrorServer values come from the server check and the
    /// ErrorLocal values from the on-device check.
    /// </summary>
    public enum AuthenticationStatus
    {
        Success,

        /// <summary>
        /// Sign-in succeeded, distinct from plain Success.
        /// </summary>
        SuccessEquivalentUser,

        ErrorServerWrongCredentials,

        ErrorServerDomainInactive,

        ErrorServerClientVersionTooLow,

        ErrorServerKey,

        ErrorLocalWrongCredentials,

        ErrorLocalUserNotExists,

        ErrorLocalKey,

        /// <summary>
        /// A general server failure not covered by the more specific server errors above.
        /// </summary>
        ErrorServer
    }

    /// <summary>
    /// Authenticates against either the stored local credentials or the server. Only the server
    /// check is asynchronous.
    /// </summary>
    public interface IAuthenticationHandler
    {
        AuthenticationResult AuthenticateToLocalApp(string domainName, string userName, string password);

        Task<AuthenticationResult> AuthenticateToServerAsync(string domainName, string userName, string password);
    }
}
