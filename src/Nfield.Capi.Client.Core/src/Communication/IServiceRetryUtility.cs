/*
 * Async retry that takes a Func<Task>, so each attempt can start the operation again.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Threading.Tasks;

    public interface IServiceRetryUtility
    {
        Task<RetryResult> RetryAsync(Func<Task> operation, int maxRetryCount);
    }
}
