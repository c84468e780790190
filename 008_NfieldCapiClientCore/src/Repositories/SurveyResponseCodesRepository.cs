/*
 * Keeps each survey's list of response codes in the SurveyResponseCodes table: it reads all codes
 * at or above 200, reads one code by value, replaces the whole set, and deletes it.
 * SetResponseCodesForSurvey opens one connection and a transaction, calls DeleteResponseCodes to
 * clear the survey's rows, then calls AddResponseCode once per code, and commits after the last
 * insert. The two private helpers work on the caller's open connection instead of opening their
 * own, and DeleteSurveyResponseCodes reuses the delete helper outside a transaction. Every
 * statement runs through the shared retry helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    [Binding(typeof(ISurveyResponseCodesRepository))]
    public class SurveyResponseCodesRepository : RepositoryBase, ISurveyResponseCodesRepository
    {
        /// <summary>
        /// Every reader and non-query execution below goes through this helper instead of executing
        /// the command directly.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SurveyResponseCodesRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");

            _retry = retry;
        }

        /// <summary>
        /// Codes below 200 are filtered out in SQL here, while GetSingleResponseCodeForSurvey has
        /// no such filter. For a survey holding codes 150 and 210, this returns only 210, yet a
        /// single lookup of 150 still finds it. An unknown survey yields an empty list.
        /// </summary>
        public IEnumerable<SurveyResponseCode> GetResponseCodesForSurvey(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            var responseCodes = new List<SurveyResponseCode>();

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        SELECT
                            ResponseCode,
                            Description,
                            IsDefinite,
                            IsSelectable,
                            AllowAppointment
                        FROM
                            SurveyResponseCodes
                        WHERE
                            SurveyId = @surveyId AND
                            ResponseCode >= 200";

                    command.AddInputParameter("surveyId", surveyId, DbType.String);

                    using (var reader = _retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            // Columns are looked up by name with GetOrdinal, so reordering the
                            // SELECT list does not break this mapping.
                            responseCodes.Add(
                                new SurveyResponseCode 
                                {
                                    ResponseCode = reader.GetInt32(reader.GetOrdinal("ResponseCode")),
                                    Description = reader.GetStringColumn(reader.GetOrdinal("Description"), null),
                                    IsDefinite = reader.GetBoolean(reader.GetOrdinal("IsDefinite")),
                                    IsSelectable = reader.GetBoolean(reader.GetOrdinal("IsSelectable")),
                                    AllowAppointment = reader.GetBoolean(reader.GetOrdinal("AllowAppointment"))
                                });
                        }
                    }
                }
            }
            return responseCodes;
        }

        /// <summary>
        /// Returns null when no row matches the survey and code. The loop reads every matching row
        /// and overwrites the result each time, so if more than one row matched, the last one read
        /// is returned.
        /// </summary>
        public SurveyResponseCode GetSingleResponseCodeForSurvey(string surveyId, int code)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            SurveyResponseCode responseCode = null;

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        SELECT
                            ResponseCode,
                            Description,
                            IsDefinite,
                            IsSelectable,
                            AllowAppointment
                        FROM
                            SurveyResponseCodes
                        WHERE
                            SurveyId = @surveyId AND 
                            ResponseCode = @code";

                    command.AddInputParameter("surveyId", surveyId, DbType.String);
                    command.AddInputParameter("code", code, DbType.Int32);

                    using (var reader = _retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            responseCode = new SurveyResponseCode
                                {
                                    ResponseCode = reader.GetInt32(reader.GetOrdinal("ResponseCode")),
                                    Description = reader.GetStringColumn(reader.GetOrdinal("Description"), null),
                                    IsDefinite = reader.GetBoolean(reader.GetOrdinal("IsDefinite")),
                                    IsSelectable = reader.GetBoolean(reader.GetOrdinal("IsSelectable")),
                                    AllowAppointment = reader.GetBoolean(reader.GetOrdinal("AllowAppointment"))
                                };
                        }
                    }
                }
            }
            return responseCode;
        }

        /// <summary>
        /// Replaces rather than merges: the survey's existing codes are deleted first, then every
        /// given code is inserted, and the transaction is committed only after the last insert. If
        /// an insert throws, Commit is not reached. An empty sequence leaves the survey with no
        /// codes.
        /// </summary>
        public void SetResponseCodesForSurvey(string surveyId, IEnumerable<SurveyResponseCode> responseCodes)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNull(responseCodes, "responseCodes");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    // Must come before the inserts; otherwise codes already stored for the survey
                    // would stay next to the new ones.
                    DeleteResponseCodes(connection, surveyId);

                    foreach (var responseCode in responseCodes)
                    {
                        AddResponseCode(connection, surveyId, responseCode);
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Writes one code on the connection the caller has already opened. It opens, begins and
        /// commits nothing itself, and the row count is only logged.
        /// </summary>
        private void AddResponseCode(IDbConnection connection, string surveyId, SurveyResponseCode responseCode)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"
                    INSERT INTO
                        SurveyResponseCodes
                    (
                        SurveyId,
                        ResponseCode,
                        Description,
                        IsDefinite,
                        IsSelectable,
                        AllowAppointment)
                    VALUES (
                        @surveyId,
                        @responseCode,
                        @description,
                        @isDefinite,
                        @isSelectable,
                        @allowAppointment)";

                command.AddInputParameter("surveyId", surveyId, DbType.String);
                command.AddInputParameter("responseCode", responseCode.ResponseCode, DbType.Int32);
                command.AddInputParameter("description", responseCode.Description, DbType.String);
                command.AddInputParameter("isDefinite", responseCode.IsDefinite, DbType.Boolean);
                command.AddInputParameter("isSelectable", responseCode.IsSelectable, DbType.Boolean);
                command.AddInputParameter("allowAppointment", responseCode.AllowAppointment, DbType.Boolean);

                var count = _retry.RetryNonQuery(command);

                Log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("Count", count).Debug("Response codes inserted");
            }
        }

        /// <summary>
        /// Opens its own connection and clears the survey's codes without a transaction, using the
        /// same helper that SetResponseCodesForSurvey calls before it re-inserts.
        /// </summary>
        public void DeleteSurveyResponseCodes(string surveyId)
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                DeleteResponseCodes(connection, surveyId);
            }
        }

        /// <summary>
        /// Deletes every code of the survey, including those below 200 that
        /// GetResponseCodesForSurvey never returns. It expects an open connection, and the affected
        /// row count is only logged.
        /// </summary>
        private void DeleteResponseCodes(IDbConnection connection, string surveyId)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"
                    DELETE FROM
                        SurveyResponseCodes
                    WHERE
                        SurveyId = @surveyId";

                command.AddInputParameter("surveyId", surveyId, DbType.String);

                var count = _retry.RetryNonQuery(command);

                Log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("Count", count).Debug("Response codes deleted");
            }
        }
    }
}
