/*
 * Runs an operation with a maxRetryCount limit; RetryStatus separates success from reaching that
 * count.
 */
using System;

namespace Nfield.Capi.Client.Core.Communication
{
    public interface IRetryUtility
    {
        RetryResult Retry( Action operation, int maxRetryCount );
    }

    public enum RetryStatus
    {
        Succeeded,
        RetryCountReached
    }
}
