using Nfield.Capi.Client.Core.Communication;
using Serilog;
using TordeRia;
using TordeRia.Logging;

namespace Nfield.Capi.Client;

/// <summary>
/// The asynchronous twin of RetryUtility: runs a service call up to maxRetryCount times and stops
/// at the first success, keeping only the last failure.
/// </summary>
public class ServiceRetryUtility : IServiceRetryUtility
{
    private readonly ILogger _log;

    public ServiceRetryUtility(ILogger log)
    {
        Ensure.ArgumentNotNull(log, "log");

        _log = log.ForContext(GetType());
    }

    public async Task<RetryResult> RetryAsync(Func<Task> operation, int maxRetryCount)
    {
        Ensure.ArgumentNotNull(operation, "operation");

        Exception lastException = null;

        for (int i = 0; i < maxRetryCount; i++)
        {
            try
            {
                await operation().ConfigureAwait(false);
                return new RetryResult(RetryStatus.Succeeded, null);
            }
            catch (Exception ex)
            {
                lastException = ex;

                _log
                    .WithCustomProperty("RetryCount", i)
                    .WithCustomProperty("MaxRetryCount", maxRetryCount)
                    .Warning(ex, "Exception thrown in service retry logic");
            }
        }

        return new RetryResult(RetryStatus.RetryCountReached, lastException);
    }
}
