/*
 * Keeps paradata entries in the Paradata table of the current domain database. Each entry is a
 * JSON value keyed by survey, interview and a type string. Values are stored as compact JSON text
 * and parsed back into JToken objects on read. StoreParaData acts as an upsert: it tries INSERT OR
 * IGNORE and, when that affected no rows, updates the value of the row with the same survey,
 * interview and type. Each operation opens its own connection and runs its command through the
 * injected retry helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using Serilog.Context;

namespace Nfield.Capi.Client.Core.Repositories
{
    [ExcludeFromCodeCoverage]
    [Binding(typeof(ISurveyParaDataRepository))]
    public class SurveyParaDataRepository : RepositoryBase, ISurveyParaDataRepository
    {
        /// <summary>
        /// Runs the reader and non-query commands of every method in this class.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SurveyParaDataRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            // A null retry helper fails here at construction; the logger and registry are passed
            // to the base class.
            Ensure.ArgumentNotNull(retry, "retry");
            _retry = retry;
        }

        /// <summary>
        /// Returns a fully built list, which is empty when no row matches. Empty or null ids throw
        /// before any query.
        /// </summary>
        public IEnumerable<SurveyParaData> GetParaData(string surveyId, string interviewId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNullOrEmptyString(interviewId, "interviewId");

            var surveyParadataList = new List<SurveyParaData>();

            using (IDbConnection dbConnection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand cmd = dbConnection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("interviewId", interviewId, DbType.String, ParameterDirection.Input, cmd));

                    // There is no ORDER BY, so entries come back in the database's own order.
                    cmd.CommandText = @"
                        SELECT
                            Type,
                            Value
                        FROM
                            Paradata
                        WHERE
                            SurveyId = @surveyId AND
                            InterviewId = @interviewId";

                    using (var reader = _retry.RetryReader(cmd))
                    {
                        while (reader.Read())
                        {
                            // Each stored text is parsed with JToken.Parse, which throws on text
                            // that is not valid JSON. Values written by this class are always
                            // serialized JToken text.
                            surveyParadataList.Add(new SurveyParaData(surveyId, interviewId, reader.GetString(0), JToken.Parse(reader.GetString(1))));
                        }
                    }
                }
            }
            return surveyParadataList;
        }

        public void StoreParaData(string surveyId, string interviewId, string paraDataType, JToken value)
        {
            // Only null is rejected here, so empty strings are accepted for storage even though
            // GetParaData throws on empty ids.
            Ensure.ArgumentNotNull(surveyId, "surveyId");
            Ensure.ArgumentNotNull(interviewId, "interviewId");
            Ensure.ArgumentNotNull(paraDataType, "paraDataType");
            Ensure.ArgumentNotNull(value, "value");

            // num is declared outside the using blocks so the update fallback can check it after
            // the insert connection has been disposed.
            int num = 0;
            using (IDbConnection dbConnection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand cmd = dbConnection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // INSERT OR IGNORE makes a conflicting insert affect 0 rows instead of
                    // throwing, and the code below relies on that 0 to choose the update path.
                    cmd.CommandText = @"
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

                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("interviewId", interviewId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("paraDataType", paraDataType, DbType.String, ParameterDirection.Input, cmd));
                    // Formatting.None writes compact JSON. For example, an object with key a and
                    // value 1 is stored as {"a":1} with no spaces or line breaks.
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("value", value.ToString(Formatting.None), DbType.String, ParameterDirection.Input, cmd));

                    num = _retry.RetryNonQuery(cmd);
                    Log.WithCustomProperty("surveyId", surveyId)
                        .WithCustomProperty("interviewId", interviewId)
                        .WithCustomProperty("paraDataType", paraDataType)
                        .WithCustomProperty("count", num).Debug("Para data inserted");
                }
            }

            // Zero affected rows means the insert was skipped, so the value is written by UPDATE
            // instead. This update runs on a second connection after the first one has closed.
            if (num == 0)
            {
                UpdateParaData(surveyId, interviewId, paraDataType, value);
            }                   
        }

        /// <summary>
        /// Reached only through StoreParaData after an ignored insert, and repeats the same null
        /// checks.
        /// </summary>
        private void UpdateParaData (string surveyId, string interviewId, string paraDataType, JToken value)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");
            Ensure.ArgumentNotNull(interviewId, "interviewId");
            Ensure.ArgumentNotNull(paraDataType, "paraDataType");
            Ensure.ArgumentNotNull(value, "value");

            using (IDbConnection dbConnection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand cmd = dbConnection.CreateCommand())
                {                    
                    cmd.CommandType = CommandType.Text;                    
                    // Only Value changes; the three key columns in the WHERE clause pick the row
                    // that the ignored insert clashed with. If no row matches, nothing is changed.
                    cmd.CommandText = @"
                        UPDATE
                            Paradata
                        SET 
                            Value = @value
                        WHERE  
                            SurveyId = @surveyId AND 
                            InterviewId = @interviewId AND
                            Type = @paraDataType";

                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("interviewId", interviewId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("paraDataType", paraDataType, DbType.String, ParameterDirection.Input, cmd));
                    // The value is serialized the same way as in the insert, so stored text stays
                    // in compact form on both paths.
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("value", value.ToString(Formatting.None), DbType.String, ParameterDirection.Input, cmd));

                    // The affected-row count is logged only and is not returned.
                    int num = _retry.RetryNonQuery (cmd);
                    Log.WithCustomProperty("surveyId", surveyId)
                        .WithCustomProperty("interviewId", interviewId)
                        .WithCustomProperty("paraDataType", paraDataType)
                        .WithCustomProperty("count", num).Debug("Para data updated");
                }
            }
        }        
        
        /// <summary>
        /// A null or empty survey id returns without touching the database.
        /// </summary>
        public void DeleteAllParaDataForSurvey(string surveyId)
        {
            if (string.IsNullOrEmpty(surveyId))
            {
                return;
            }

            using (IDbConnection dbConnection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand cmd = dbConnection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Removes every paradata entry of the survey, across all interviews and types.
                    cmd.CommandText = @"
                        DELETE FROM
                            Paradata
                        WHERE
                            SurveyId = @surveyId";

                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, cmd));

                    int num = _retry.RetryNonQuery (cmd);
                    Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", num).Debug("Para data deleted");
                }
            }
        }
    }
}
