/*
 * An asynchronous command. Its cancellation token is a property, so set it before calling
 * ExecuteAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICmdletAsync
    {
        Type ParametersType { get; }
        CancellationToken CancellationToken { get; set; }

        Task ExecuteAsync(object parameters);
    }
}
