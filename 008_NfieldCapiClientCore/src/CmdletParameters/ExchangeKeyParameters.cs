using TordeRia;
using Nfield.Capi.Client.Core.Communication;

namespace Nfield.Capi.Client.Core.CmdletParameters;

/// <summary>
/// Holds a password together with the result of authentication. The password must be non-empty.
/// </summary>
internal sealed class ExchangeKeyParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private string _password;
    private AuthenticationResult _authenticationResult;

    #endregion

    #region Properties

    public string Password
    {
        get
        {
            EnsureInitialized();
            return _password;
        }
        set
        {
            Ensure.ArgumentNotNullOrEmptyString(value, "Password");
            _password = value;
        }
    }


    public AuthenticationResult AuthenticationResult
    {
        get
        {
            EnsureInitialized();
            return _authenticationResult;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "AuthenticationResult");
            _authenticationResult = value;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Return a string indicating current state of the of the instance of ExchangeKeyParameters.
    /// </summary>
    /// <returns>A string indicating current state of the of the instance of ExchangeKeyParameters.</returns>
    public override string ToString()
    {
        // Only the authentication status is logged, so the password and the key data stay out of
        // the log line.
        return "Auth result status: {0}".FormatInvariant(this.AuthenticationResult.Status);
    }

    #endregion
}
