/*
 * Passes database commands and actions to ISqlcipherRetry with fixed values: 5 for the retry count
 * and 200 for the interval in milliseconds. As a result, every repository caller shares the same
 * retry settings.
 */
using System;
using System.Data;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof (ICapiRepositoryRetry), Behavior = BindingBehavior.Singleton)]
    internal class CapiRepositoryRetry : ICapiRepositoryRetry
    {
        /// <summary>
        /// Changing these constants changes the retry values for all three methods at once.
        /// </summary>
        private const int NumberOfRetries = 5;
        private const int IntervalInMilliseconds = 200;
        private readonly ISqlcipherRetry _retry;

        public CapiRepositoryRetry(ISqlcipherRetry retry)
        {
            Ensure.ArgumentNotNull(retry, nameof(retry));
            _retry = retry;
        }

        public int RetryNonQuery(IDbCommand command)
        {
            return _retry.RetryNonQuery(command, NumberOfRetries, IntervalInMilliseconds);
        }

        public IDataReader RetryReader(IDbCommand command)
        {
            return _retry.RetryReader(command, NumberOfRetries, IntervalInMilliseconds);
        }

        public void RetryLinear(Action action)
        {
            _retry.RetryLinear(action, NumberOfRetries, IntervalInMilliseconds);
        }
    }
}
