/*
 * Runs cmdlets by name, synchronously or asynchronously, with or without a parameter object and
 * with or without a typed result. Every asynchronous form takes a cancellation token, and T names
 * the result type the caller expects.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICmdletInvoker
    {
        void InvokeCmdlet(string cmdletName);
        void InvokeCmdlet(string cmdletName, object parameters);
        Task InvokeCmdletAsync(string cmdletName, CancellationToken cancellationToken);
        Task InvokeCmdletAsync(string cmdletName, object parameters, CancellationToken cancellationToken);
        T InvokeCmdletWithResult<T>(string cmdletName);
        T InvokeCmdletWithResult<T>(string cmdletName, object parameters);
        Task<T> InvokeCmdletWithResultAsync<T>(string cmdletName, CancellationToken cancellationToken);
        Task<T> InvokeCmdletWithResultAsync<T>(string cmdletName, object parameters, CancellationToken cancellationToken);
    }
}
