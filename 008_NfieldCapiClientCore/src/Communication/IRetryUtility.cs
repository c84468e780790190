/*
 * Runs an action again and again until it completes without throwing or a try limit is reached,
 * then reports which happened together with the last exception. Each failure is logged as a
 * warning, and tries follow one another with no delay.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Serilog;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Communication
{
    public interface IRetryUtility
    {
        RetryResult Retry(Action operation, int maxRetryCount);
    }

    /// <summary>
    /// Status tells whether any try succeeded; LastException is null on success and holds the final
    /// failure otherwise.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "We don't compare")]
    public struct RetryResult
    {
        public Exception LastException { get; private set; }

        public RetryStatus Status { get; private set; }

        public RetryResult(RetryStatus status, Exception lastException)
            : this()
        {
            this.Status = status;
            this.LastException = lastException;
        }
    }

    public enum RetryStatus
    {
        Succeeded,
        RetryCountReached
    }

    [Binding(typeof(IRetryUtility))]
    public class RetryUtility : IRetryUtility
    {
        private readonly ILogger _log;

        public RetryUtility(ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");

            _log = log.ForContext(this.GetType());
        }

        /// <summary>
        /// maxRetryCount is the total number of tries, so 3 runs the action at most three times;
        /// zero or a negative value never runs it and returns RetryCountReached with a null
        /// LastException.
        /// </summary>
        public RetryResult Retry(Action operation, int maxRetryCount)
        {
            Ensure.ArgumentNotNull(operation, "operation");

            Exception lastException = null;

            for (int i = 0; i < maxRetryCount; i++)
            {
                try
                {
                    operation();
                    return new RetryResult(RetryStatus.Succeeded, null);
                }
                catch (Exception ex)
                {
                    lastException = ex;

                    // RetryCount is the zero-based try index, so the third failure of three logs
                    // 2.
                    _log
                        .WithCustomProperty("RetryCount", i)
                        .WithCustomProperty("MaxRetryCount", maxRetryCount)
                        .Warning(ex, "Exception thrown in retry logic");
                }
            }

            return new RetryResult(RetryStatus.RetryCountReached, lastException);
        }
    }
}
