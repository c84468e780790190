/*
 * Stores raw interview result entries in the current domain database's RawInterviewResults table
 * and removes them, either all at once or by age. Each method opens its own connection from
 * DatabaseRegistry.CurrentDomainDatabase and builds one text command. It runs that command through
 * the retry wrapper and logs the affected row count at debug level. Calls share no state beyond
 * the injected dependencies, so they need no particular order.
 */
using System.Data;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    [Binding(typeof(IRawInterviewResultRepository))]
    public class RawInterviewResultRepository : RepositoryBase, IRawInterviewResultRepository
    {
        /// <summary>
        /// Retry wrapper that runs every command in this class; the row counts it returns are only
        /// logged, never checked.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public RawInterviewResultRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry) : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(retry, "retry");

            _retry = retry;
        }

        /// <summary>
        /// Inserts one row per call. The result, its LogTime and its Data are checked for null, and
        /// InterviewerId for null or empty, before any connection is opened.
        /// </summary>
        public void AddResultLog(RawInterviewResult rawInterviewResult)
        {
            Ensure.ArgumentNotNull(rawInterviewResult,"rawInterviewResult");
            Ensure.ArgumentNotNullOrEmptyString(rawInterviewResult.InterviewerId, "InterviewerId");
            Ensure.ArgumentNotNull(rawInterviewResult.LogTime,"LogTime");
            Ensure.ArgumentNotNull(rawInterviewResult.Data,"Data");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = @"
                        INSERT INTO
                            RawInterviewResults
                        (
                            InterviewerId,
                            LogTime,
                            Data)
                        VALUES (
                            @interviewerId,
                            @logTime,
                            @data)";

                    // Values are bound as named parameters rather than written into the SQL text;
                    // LogTime is typed as DateTime and both text fields as String.
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("interviewerId", rawInterviewResult.InterviewerId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("logTime", rawInterviewResult.LogTime, DbType.DateTime, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("data", rawInterviewResult.Data, DbType.String, ParameterDirection.Input, cmd));

                    int numberInserted = _retry.RetryNonQuery(cmd);

                    // The count is the number RetryNonQuery returned for the insert, normally 1
                    // for this single-row statement.
                    Log.WithCustomProperty("Count", numberInserted).Debug("Results logged");
                }
            }
        }

        /// <summary>
        /// Removes every row regardless of LogTime, unlike DeleteRecords, which keeps recent
        /// entries.
        /// </summary>
        public void ClearLog()
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = @"DELETE FROM RawInterviewResults";

                    int numberDeleted = _retry.RetryNonQuery(cmd);

                    Log.WithCustomProperty("Count", numberDeleted).Debug("Logs cleared");
                }
            }
        }

        public void DeleteRecords()
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // date('now','-30 day') is evaluated by the database (SQLite's date function)
                    // and yields the date thirty days before the current date, with no time part;
                    // rows whose LogTime compares at or before it are removed and newer ones stay.
                    cmd.CommandText = @"DELETE FROM RawInterviewResults WHERE LogTime <=  date('now','-30 day')";

                    int numberDeleted = _retry.RetryNonQuery(cmd);

                    Log.WithCustomProperty("Count", numberDeleted).Debug("Records deleted");
                }
            }
        }
    }
}
