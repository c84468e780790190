/*
 * Runs a database call and repeats it while it fails with SQLite error code 5, waiting a fixed
 * startMillisecondsInterval through the injected ISleep between tries. Any other exception
 * propagates at once. Error code 5 is rethrown once maxAttempts failures have been counted. The
 * three methods share this loop and differ only in what they run and return.
 */
using System;
using System.Data;
using System.Threading;
using Microsoft.Data.Sqlite;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(ISqlcipherRetry), Behavior = BindingBehavior.Transient)]
    internal class SqlcipherRetry : ISqlcipherRetry
    {
        public SqlcipherRetry(ISleep sleep)
        {
            Ensure.ArgumentNotNull(sleep, nameof(sleep));

            _sleep = sleep;

        }
        /// <summary>
        /// With maxAttempts 3 the command runs at most three times. Failures one and two each lead
        /// to a sleep, and the third failure reaches the limit and is rethrown. With 0 or 1 there
        /// is a single run and no sleep.
        /// </summary>
        public int RetryNonQuery(IDbCommand command, int maxAttempts, int startMillisecondsInterval)
        {
            Ensure.ArgumentNotNull(command, nameof(command));

            var attempt = 0;

            do
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (SqliteException exception)
                {
                    if (exception.SqliteErrorCode != 5)
                    {
                        throw;
                    }
                    attempt++;

                    if (attempt >= maxAttempts)
                    {
                        throw;
                    }
                    // The wait is the same for every attempt; it does not grow.
                    _sleep.Sleep(startMillisecondsInterval);
                }
            } while (true);
        }

        public IDataReader RetryReader(IDbCommand command, int maxAttempts, int startMillisecondsInterval)
        {
            Ensure.ArgumentNotNull(command, nameof(command));

            var attempt = 0;

            do
            {
                try
                {
                    return command.ExecuteReader();
                }
                catch (SqliteException exception)
                {
                    if (exception.SqliteErrorCode != 5)
                    {
                        throw;
                    }
                    attempt++;

                    if (attempt >= maxAttempts)
                    {
                        throw;
                    }
                    _sleep.Sleep(startMillisecondsInterval);
                }
            } while (true);
        }

        /// <summary>
        /// The action reruns whole on each retry, so work it did before failing is repeated.
        /// </summary>
        public void RetryLinear(Action action, int maxAttempts, int startMillisecondsInterval)
        {
            Ensure.ArgumentNotNull(action, nameof(action));

            var attempt = 0;

            do
            {
                try
                {
                    action();
                    return;
                }
                catch (SqliteException exception)
                {
                    if (exception.SqliteErrorCode != 5)
                    {
                        throw;
                    }
                    attempt++;

                    if (attempt >= maxAttempts)
                    {
                        throw;
                    }
                    _sleep.Sleep(startMillisecondsInterval);
                }
            } while (true);
        }

        private readonly ISleep _sleep;
    }
}
