
namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Signs the current user out.
    /// </summary>
    public interface ISignOutFunction : IFunctionAsync<bool>
    {
    }
}
