/*
 * An asynchronous command with a result. T stays invariant because Task<T> is not covariant, and
 * the token is a settable property.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICmdletWithResultAsync<T>
    {
        Type ParametersType { get; }
        CancellationToken CancellationToken { get; set; }
        
        Task<T> ExecuteAsync(object parameters);
    }
}
