using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Communication;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Signs the user in, locally or on the server.
    /// </summary>
    public interface ISignInFunction : IFunctionAsync<SignInParameter, AuthenticationResult>
    {
    }
}
