/*
 * Writes, empties and prunes the RawInterviewResults table of the current domain database. Each
 * public method opens its own connection and builds one text command. It runs that command through
 * the injected retry helper and logs the affected-row count at debug level under a "count"
 * property. No state is kept between calls apart from the injected dependencies.
 */
using System.Data;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// Registered against IRawInterviewResultRepository for dependency injection, so consumers
    /// resolve it through that interface.
    /// </summary>
    [Binding(typeof(IRawInterviewResultRepository))]
    public class RawInterviewResultRepository :  RepositoryBase, IRawInterviewResultRepository
    {
        /// <summary>
        /// Every command in this class is executed through this helper; the constructor rejects
        /// null.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public RawInterviewResultRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(retry, "retry");
            _retry = retry;
        }

        /// <summary>
        /// Inserts one row. The input, the interviewer id (which must be non-empty) and the data
        /// are all checked before any connection is opened, so invalid input never reaches the
        /// database.
        /// </summary>
        public void AddResultLog(RawInterviewResult rawInterviewResult)
        {
            Ensure.ArgumentNotNull(rawInterviewResult, "rawInterviewResult");
            Ensure.ArgumentNotNullOrEmptyString(rawInterviewResult.InterviewerId, "InterviewerId");
            Ensure.ArgumentNotNull(rawInterviewResult.LogTime, "LogTime");
            Ensure.ArgumentNotNull(rawInterviewResult.Data, "Data");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"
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

                // Values are bound as parameters rather than spliced into the SQL text; each name
                // matches an @-placeholder above without the @ prefix.
                command.Parameters.Add(RepositoryUtils.CreateParameter("interviewerId", rawInterviewResult.InterviewerId, DbType.String, ParameterDirection.Input, command));
                command.Parameters.Add(RepositoryUtils.CreateParameter("logTime", rawInterviewResult.LogTime, DbType.DateTime, ParameterDirection.Input, command));
                command.Parameters.Add(RepositoryUtils.CreateParameter("data", rawInterviewResult.Data, DbType.String, ParameterDirection.Input, command));

                // The returned row count, normally 1 for this single-row insert, is used only for
                // the debug log.
                var rowsAffected = _retry.RetryNonQuery(command);

                Log.WithCustomProperty("count", rowsAffected).Debug("Results logged");
            }
        }

        /// <summary>
        /// Removes every row regardless of age, unlike DeleteRecords, which keeps recent entries.
        /// </summary>
        public void ClearLog()
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "DELETE FROM RawInterviewResults";

                var rowsAffected = _retry.RetryNonQuery(command);

                Log.WithCustomProperty("count", rowsAffected).Debug("Logs cleared");
            }
        }

        public void DeleteRecords()
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // SQLite's date('now','-30 day') yields the date 30 days back; rows logged at or
                // before it are removed and newer ones stay.
                command.CommandText = "DELETE FROM RawInterviewResults WHERE LogTime <=  date('now','-30 day')";

                var rowsAffected = _retry.RetryNonQuery(command);

                Log.WithCustomProperty("count", rowsAffected).Debug("Records deleted");
            }
        }
    }
}
