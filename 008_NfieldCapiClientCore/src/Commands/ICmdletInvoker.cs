/*
 * Runs a cmdlet by name, with or without parameters, either discarding the outcome or returning a
 * caller-typed result.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICmdletInvoker
    {
        void InvokeCmdlet(string cmdletName);
        void InvokeCmdlet(string cmdletName, object parameters);
        T InvokeCmdletWithResult<T>(string cmdletName);
        T InvokeCmdletWithResult<T>(string cmdletName, object parameters);
    }
}
