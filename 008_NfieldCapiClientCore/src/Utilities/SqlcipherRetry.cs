namespace Nfield.Capi.Client.Core.Utilities
{
    using System;
    using System.Data;

    using TordeRia.DependencyInjection;
    using static TordeRia.Ensure;
    using Mono.Data.Sqlcipher;

    /// <summary>
    /// Retries sqlcipher exceptions
    /// </summary>
    [Binding(typeof(ISqlcipherRetry), Behavior = BindingBehavior.SingleInstance)]
    internal class SqlcipherRetry : ISqlcipherRetry
    {
        private readonly ISleep _sleep;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlcipherRetry"/> class.
        /// </summary>
        /// <param name="sleep">The sleep.</param>
        public SqlcipherRetry(ISleep sleep)
        {
            ArgumentNotNull(sleep, "sleep");

            _sleep = sleep;
        }

        /// <summary>
        /// Retrys an attempt to update the database.
        /// </summary>
        /// <param name="command">An object that represents the SQL query to be retried.</param>
        /// <param name="maxAttempts">The max attempts.</param>
        /// <param name="startMillisecondsInterval">First milliseconds interval between attempts.</param>
        public int RetryNonQuery(IDbCommand command, int maxAttempts, int startMillisecondsInterval)
        {
            // Retries only when SQLite reports Busy. Any other error is rethrown straight away.
            // maxAttempts counts executions, so a value of 3 means at most 3 runs with 2 waits. A
            // value of 0 or 1 means no retry. The wait is fixed at startMillisecondsInterval each
            // time and does not grow.
            ArgumentNotNull(command, "command");
            var attempt = 0;
            while (true)
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    if (e.ErrorCode != SQLiteErrorCode.Busy)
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
            }
        }

        /// <summary>
        /// Retrys an attempt to execture a readocommand against a database.
        /// </summary>
        /// <param name="command">An object that represents the SQL query to be retried.</param>
        /// <param name="maxAttempts">The max attempts.</param>
        /// <param name="startMillisecondsInterval">First milliseconds interval between attempts.</param>
        public IDataReader RetryReader(IDbCommand command, int maxAttempts, int startMillisecondsInterval)
        {
            // Same retry rule as RetryNonQuery, applied to opening a reader. Busy errors raised
            // later, while rows are being read, are not retried here.
            ArgumentNotNull(command, "command");
            var attempt = 0;
            while (true)
            {
                try
                {
                    return command.ExecuteReader();
                }
                catch (SqliteException e)
                {
                    if (e.ErrorCode != SQLiteErrorCode.Busy)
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
            }
        }

        /// <summary>
        /// Retries the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="maxAttempts">The max attempts.</param>
        /// <param name="startMillisecondsInterval">First milliseconds interval between attempts.</param>
        public void RetryLinear(Action action, int maxAttempts, int startMillisecondsInterval)
        {
            // Same Busy-only rule with a fixed wait. The whole action is run again, so it must be
            // able to repeat after a partial run.
            ArgumentNotNull(action, "action");
            var attempt = 0;
            while (true)
            {
                try
                {
                    action();
                    break;
                }
                catch (SqliteException e)
                {
                    if (e.ErrorCode != SQLiteErrorCode.Busy)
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
            }
        }
    }
}
