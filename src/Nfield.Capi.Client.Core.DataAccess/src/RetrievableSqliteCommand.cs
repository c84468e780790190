/*
 * Wraps an existing SqliteCommand and forwards each overridden member to it, so text, parameters,
 * connection and transaction all live on the inner command. ExecuteNonQuery, ExecuteScalar and
 * every ExecuteReader overload run through the nested RetryLogic, which reruns the inner call
 * while SQLite reports its busy code. Cancel, Prepare and CreateParameter are forwarded directly,
 * without retry. Instances come from RetrievableSqliteConnection.CreateCommand, which wraps the
 * command that the base connection builds.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Nfield.Capi.Client.Core.DataAccess
{
    public class RetrievableSqliteCommand : SqliteCommand
    {
        /// <summary>
        /// Inner command that holds all state and does the execution; each override below reads or
        /// writes it rather than the wrapper's own base state.
        /// </summary>
        private readonly SqliteCommand _sqliteCommand;

        public RetrievableSqliteCommand(SqliteCommand sqliteCommand)
        {
            _sqliteCommand = sqliteCommand;
        }

        public override bool DesignTimeVisible
        {
            get => _sqliteCommand.DesignTimeVisible;
            set => _sqliteCommand.DesignTimeVisible = value;
        }

        public override int CommandTimeout
        {
            get => _sqliteCommand.CommandTimeout;
            set => _sqliteCommand.CommandTimeout = value;
        }

        /// <summary>
        /// Parameters added through the wrapper go straight into the inner command's collection,
        /// which is the one bound when the inner command executes.
        /// </summary>
        public override SqliteParameterCollection Parameters => _sqliteCommand.Parameters;

        public override SqliteTransaction Transaction
        {
            get => _sqliteCommand.Transaction;
            set => _sqliteCommand.Transaction = value;
        }

        public override SqliteConnection Connection
        {
            get => _sqliteCommand.Connection;
            set => _sqliteCommand.Connection = value;
        }

        public override string CommandText
        {
            get => _sqliteCommand.CommandText;
            set => _sqliteCommand.CommandText = value;
        }

        public override CommandType CommandType
        {
            get => _sqliteCommand.CommandType;
            set => _sqliteCommand.CommandType = value;
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get => _sqliteCommand.UpdatedRowSource;
            set => _sqliteCommand.UpdatedRowSource = value;
        }

        public override void Cancel()
        {
            _sqliteCommand.Cancel();
        }

        public override SqliteParameter CreateParameter()
        {
            return _sqliteCommand.CreateParameter();
        }

        /// <summary>
        /// The method group converts to Func&lt;int&gt;, so the generic Do returns the affected row
        /// count.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            return RetryLogic.Do(_sqliteCommand.ExecuteNonQuery);
        }

        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            return RetryLogic.Do(() => _sqliteCommand.ExecuteReader(behavior));
        }

        public override SqliteDataReader ExecuteReader()
        {
            return RetryLogic.Do(() => _sqliteCommand.ExecuteReader());
        }

        public override async Task<SqliteDataReader> ExecuteReaderAsync(CommandBehavior behavior)
        {
            return await RetryLogic.DoAsync(() => _sqliteCommand.ExecuteReaderAsync(behavior));
        }

        public override async Task<SqliteDataReader> ExecuteReaderAsync(CancellationToken cancellationToken)
        {
            return await RetryLogic.DoAsync(() => _sqliteCommand.ExecuteReaderAsync(cancellationToken));
        }

        public override async Task<SqliteDataReader> ExecuteReaderAsync()
        {
            return await RetryLogic.DoAsync(() => _sqliteCommand.ExecuteReaderAsync());
        }

        public override async Task<SqliteDataReader> ExecuteReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        {
            return await RetryLogic.DoAsync(() => _sqliteCommand.ExecuteReaderAsync(behavior, cancellationToken));
        }

        public override object ExecuteScalar()
        {
            return RetryLogic.Do(() => _sqliteCommand.ExecuteScalar());
        }

        public override void Prepare()
        {
            _sqliteCommand.Prepare();
        }

        /// <summary>
        /// Retries only when the call throws a SqliteException whose code is SqlLiteErrorCode.Busy;
        /// any other exception fails the filter and propagates from the first attempt.
        /// </summary>
        private static class RetryLogic
        {
            const int RetryInterval = 200; //ms
            const int MaxAttempts = 5;

            public static void Do(Action action)
            {
                Do<object>(() =>
                {
                    action();
                    return null;
                });
            }

            /// <summary>
            /// Runs the action up to MaxAttempts times and sleeps RetryInterval after each busy
            /// failure, including the last. Example: five busy failures give five calls and 5 × 200
            /// = 1000 ms of blocking sleep before the new exception is thrown, while a success on
            /// the third call returns after 400 ms of waiting.
            /// </summary>
            public static T Do<T>(Func<T> action)
            {
                for (var attempted = 0; attempted < MaxAttempts; attempted++)
                {
                    try
                    {
                        return action();
                    }
                    catch (Exception e) when ((e as SqliteException)?.SqliteErrorCode == SqlLiteErrorCode.Busy)
                    {
                        Thread.Sleep(RetryInterval);
                        continue;
                    }                    
                }
                // Reached only after every attempt failed as busy; the exception is a new one that
                // keeps the Busy code, so callers can test it the same way.
                throw new SqliteException("Max number of retries exceeded.", SqlLiteErrorCode.Busy);
            }

            public static async Task DoAsync(Func<Task> action)
            {
                await DoAsync<object>(async () =>
                {
                    await action();
                    return Task.CompletedTask;
                });
            }

            /// <summary>
            /// Same attempt count and filter as Do&lt;T&gt;, but it waits with Task.Delay, so the
            /// calling thread is not blocked between attempts.
            /// </summary>
            public static async Task<T> DoAsync<T>(Func<Task<T>> action)
            {                
                for(var attempted = 0; attempted < MaxAttempts; attempted++)
                {
                    try
                    {
                        return await action();
                    }
                    catch (Exception e) when ((e as SqliteException)?.SqliteErrorCode == SqlLiteErrorCode.Busy)
                    {
                        await Task.Delay(RetryInterval);
                        continue;
                    }
                }
                throw new SqliteException("Max number of retries exceeded.", SqlLiteErrorCode.Busy);
            }
        }
    }
}
