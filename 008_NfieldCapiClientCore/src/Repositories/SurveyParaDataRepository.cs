/*
 * Stores, reads and deletes per-interview paradata in the Paradata table of the current domain
 * database; each row is keyed by survey, interview and type and holds a JSON value saved as
 * compact text. Every public method opens its own connection from
 * DatabaseRegistry.CurrentDomainDatabase and runs one parameterized statement through the shared
 * retry helper. StoreParaData is the exception: it first tries an INSERT OR IGNORE and calls
 * UpdateParaData on a second connection only when nothing was inserted. Values are written with
 * JToken.ToString(Formatting.None) and read back with JToken.Parse, so a stored value comes back
 * as the same JSON.
 */
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Utilities;
using System.Collections.Generic;
using System.Data;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// Registered for dependency injection against ISurveyParaDataRepository; besides what
    /// RepositoryBase holds, the retry helper is the only state this class keeps.
    /// </summary>
    [Binding(typeof(ISurveyParaDataRepository))]
    public class SurveyParaDataRepository : RepositoryBase, ISurveyParaDataRepository
    {
        /// <summary>
        /// Every reader and non-query execution in this class goes through this helper rather than
        /// calling the command directly.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SurveyParaDataRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");

            _retry = retry;
        }

        /// <summary>
        /// Returns all paradata types recorded for one interview. The rows are copied into a list
        /// before the connection closes, so the caller can enumerate after disposal; an interview
        /// with no rows yields an empty list, not null.
        /// </summary>
        public IEnumerable<SurveyParaData> GetParaData(string surveyId, string interviewId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNullOrEmptyString(interviewId, "interviewId");

            var paraDataList = new List<SurveyParaData>();

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));
                    command.Parameters.Add(RepositoryUtils.CreateParameter("interviewId", interviewId, DbType.String, ParameterDirection.Input, command));

                    command.CommandText = @"
                        SELECT
                            Type,
                            Value
                        FROM
                            Paradata
                        WHERE
                            SurveyId = @surveyId AND
                            InterviewId = @interviewId";

                    using (var reader = _retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            // Column 0 is Type and column 1 is Value, matching the SELECT order.
                            // The stored text is parsed back into a JToken, so a row saved as
                            // {"x":1} returns an object token. The survey and interview ids come
                            // from the arguments, not from the row.
                            paraDataList.Add(new SurveyParaData(surveyId, interviewId, reader.GetString(0), JToken.Parse(reader.GetString(1))));
                        }
                    }
                }
            }
            return paraDataList;
        }

        /// <summary>
        /// Upserts one paradata value by trying the insert first and using the update only as a
        /// fallback, so the first write for a key takes one statement and later writes take two.
        /// Unlike GetParaData, empty strings pass the guards here because only null is checked.
        /// </summary>
        public void StoreParaData(string surveyId, string interviewId, string paraDataType, JToken value)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");
            Ensure.ArgumentNotNull(interviewId, "interviewId");
            Ensure.ArgumentNotNull(paraDataType, "paraDataType");
            Ensure.ArgumentNotNull(value, "value");

            // Declared outside the using blocks so the insert result outlives the connection and
            // decides whether the update runs.
            var count = 0;

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // INSERT OR IGNORE leaves the table unchanged when the new row would break a
                    // constraint, such as an existing row for the same survey, interview and type.
                    // In that case it reports 0 affected rows instead of failing.
                    command.CommandText = @"
                        INSERT OR IGNORE INTO
                            Paradata
                        (
                            SurveyId,
                            InterviewId,
                            Type,
                            Value)
                        VALUES (
                            @surveyId,
                            @interviewId,
                            @paraDataType,
                            @value)";

                    command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));
                    command.Parameters.Add(RepositoryUtils.CreateParameter("interviewId", interviewId, DbType.String, ParameterDirection.Input, command));
                    command.Parameters.Add(RepositoryUtils.CreateParameter("paraDataType", paraDataType, DbType.String, ParameterDirection.Input, command));
                    // Serialized without indentation, so an object with key a and value 1 is
                    // stored as {"a":1}; UpdateParaData uses the same formatting, so both paths
                    // write identical text.
                    command.Parameters.Add(RepositoryUtils.CreateParameter("value", value.ToString(Newtonsoft.Json.Formatting.None), DbType.String, ParameterDirection.Input, command));

                    count = _retry.RetryNonQuery(command);

                    Log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("InterviewId", interviewId)
                        .WithCustomProperty("ParadataType", paraDataType).WithCustomProperty("Count", count)
                        .Debug("Para data inserted");
                }
            }

            // If something was inserted, return
            if (count != 0)
            {
                return;
            }

            // A count of 0 means the insert was ignored, so the existing row's Value is
            // overwritten instead. This runs after the first connection has been disposed, on a
            // connection of its own.
            UpdateParaData(surveyId, interviewId, paraDataType, value);
        }

        /// <summary>
        /// Overwrites Value in the row that matches all three keys. If no such row exists it
        /// changes nothing and logs a Count of 0. Only StoreParaData calls it, after its insert was
        /// ignored.
        /// </summary>
        private void UpdateParaData(string surveyId, string interviewId, string paraDataType, JToken value)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");
            Ensure.ArgumentNotNull(interviewId, "interviewId");
            Ensure.ArgumentNotNull(paraDataType, "paraDataType");
            Ensure.ArgumentNotNull(value, "value");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        UPDATE
                            Paradata
                        SET 
                            Value = @value
                        WHERE  
                            SurveyId = @surveyId AND 
                            InterviewId = @interviewId AND
                            Type = @paraDataType";

                    command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));
                    command.Parameters.Add(RepositoryUtils.CreateParameter("interviewId", interviewId, DbType.String, ParameterDirection.Input, command));
                    command.Parameters.Add(RepositoryUtils.CreateParameter("paraDataType", paraDataType, DbType.String, ParameterDirection.Input, command));
                    command.Parameters.Add(RepositoryUtils.CreateParameter("value", value.ToString(Newtonsoft.Json.Formatting.None), DbType.String, ParameterDirection.Input, command));

                    var count = _retry.RetryNonQuery(command);

                    Log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("InterviewId", interviewId)
                        .WithCustomProperty("ParadataType", paraDataType).WithCustomProperty("Count", count)
                        .Debug("Para data updated");
                }
            }
        }

        /// <summary>
        /// Unlike the other methods here, which guard their arguments, a null or empty survey id
        /// makes this a silent no-op.
        /// </summary>
        public void DeleteAllParaDataForSurvey(string surveyId)
        {
            if (string.IsNullOrEmpty(surveyId))
            {
                return;
            }

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // Removes paradata for every interview of the survey at once; the affected row
                    // count is logged, not returned.
                    command.CommandText = @"
                        DELETE FROM
                            Paradata
                        WHERE
                            SurveyId = @surveyId";
                    command.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, command));

                    var count = _retry.RetryNonQuery(command);

                    Log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("Count", count)
                        .Debug("Para data deleted");
                }
            }
        }
    }
}
