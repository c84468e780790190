/*
 * Retries a synchronous action up to maxRetryCount; RetryStatus names the two outcomes.
 */
using System;

namespace Nfield.Capi.Client.Core.Communication
{
    public enum RetryStatus
    {
        Succeeded,

        RetryCountReached
    }

    public interface IRetryUtility
    {
        RetryResult Retry(Action operation, int maxRetryCount);
    }
}
