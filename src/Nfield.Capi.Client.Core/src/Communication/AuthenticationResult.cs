namespace Nfield.Capi.Client.Core.Communication
{
    using Nfield.Capi.Client.Core.ClientData;

    /// <summary>
    /// Outcome of a sign-in; User is the stored user the attempt was made for, or null when there
    /// is none.
    /// </summary>
    public class AuthenticationResult
    {
        public AuthenticationResult(AuthenticationStatus status, User user)
        {
            this.Status = status;
            this.User = user;
        }

        public AuthenticationStatus Status { get; private set; }

        public User User { get; private set; }
    }
}
