/*
 * Reads, replaces and deletes a survey's response codes in the SurveyResponseCodes table of the
 * current domain database, opening a new connection for each public call. Both reads map each row
 * to a SurveyResponseCodeModel, reading the three flag columns as nullable booleans.
 * SetResponseCodesForSurvey replaces a survey's codes by deleting all of its rows and then
 * inserting the given ones on one connection after beginning a transaction. DeleteResponseCodes
 * and AddResponseCode are helpers that work on a connection the caller has already opened. Every
 * command is executed through the injected retry object.
 */
namespace Nfield.Capi.Client.Core.Repositories
{
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;

    using Nfield.Capi.Client.Core.DataAccess;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Utilities;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    using Serilog;

    [ExcludeFromCodeCoverage]
    [Binding(typeof(ISurveyResponseCodesRepository))]
    public class SurveyResponseCodesRepository : RepositoryBase, ISurveyResponseCodesRepository
    {
        /// <summary>
        /// Executes every reader and non-query in this class; the constructor rejects a null value,
        /// so it is always set.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SurveyResponseCodesRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, nameof(retry));
            _retry = retry;
        }

        /// <summary>
        /// Returns a new list holding only codes of 200 or more for the survey, and an empty list
        /// rather than null when none match. For example, stored codes 12 and 201 give one model,
        /// for 201.
        /// </summary>
        public IEnumerable<SurveyResponseCodeModel> GetResponseCodesForSurvey(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));
            var result = new List<SurveyResponseCodeModel>();

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The ResponseCode >= 200 condition is the only thing hiding lower codes.
                    // GetSingleResponseCodeForSurvey has no such condition, so it can return a
                    // code that this method leaves out.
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

                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);

                    // The nested using blocks dispose the reader first, then the command, then the
                    // connection.
                    using (var reader = _retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            // ResponseCode is read with GetInt32, so a NULL in that column throws
                            // instead of becoming a default. Description and the flags go through
                            // helpers that accept missing values.
                            result.Add(
                                new SurveyResponseCodeModel
                                    {
                                        ResponseCode = reader.GetInt32(reader.GetOrdinal("ResponseCode")),
                                        Description = reader.GetStringColumn(reader.GetOrdinal("Description")),
                                        IsDefinite = reader.GetNullableBoolean("IsDefinite"),
                                        IsSelectable = reader.GetNullableBoolean("IsSelectable"),
                                        AllowAppointment =
                                            reader.GetNullableBoolean("AllowAppointment")
                                    });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up one code for the survey, with no lower bound on the code, and returns null when
        /// no row matches. If several rows match, each pass of the loop overwrites result, so the
        /// last row read is returned.
        /// </summary>
        public SurveyResponseCodeModel GetSingleResponseCodeForSurvey(string surveyId, int code)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));
            // Stays null when the reader returns no rows, and that null is what the caller
            // receives.
            SurveyResponseCodeModel result = null;

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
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

                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "code", code, DbType.Int32);

                    using (var reader = _retry.RetryReader(command))
                    {
                        while (reader.Read())
                        {
                            result = new SurveyResponseCodeModel
                                    {
                                        ResponseCode = reader.GetInt32(reader.GetOrdinal("ResponseCode")),
                                        Description = reader.GetStringColumn(reader.GetOrdinal("Description")),
                                        IsDefinite = reader.GetNullableBoolean("IsDefinite"),
                                        IsSelectable = reader.GetNullableBoolean("IsSelectable"),
                                        AllowAppointment =
                                            reader.GetNullableBoolean("AllowAppointment")
                                    };
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces the survey's whole set of codes. An empty responseCodes leaves the survey with
        /// no codes. If any command throws, Commit is never reached and the transaction is disposed
        /// uncommitted.
        /// </summary>
        public void SetResponseCodesForSurvey(string surveyId, IEnumerable<SurveyResponseCodeModel> responseCodes)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));
            Ensure.ArgumentNotNull(responseCodes, nameof(responseCodes));

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // The delete runs before the inserts so that only the new set remains. Codes below
                // 200 are deleted too, even though GetResponseCodesForSurvey never returns them.
                DeleteResponseCodes(connection, surveyId);

                foreach (var responseCode in responseCodes)
                {
                    AddResponseCode(connection, surveyId, responseCode);
                }

                // Commit runs only after every insert has returned.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Inserts one row on the caller's open connection and neither opens nor closes it. The
        /// three flag values are passed unchanged as Boolean parameters.
        /// </summary>
        private void AddResponseCode(
            IDbConnection connection,
            string surveyId,
            SurveyResponseCodeModel responseCode)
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

                RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                RepositoryUtils.AddInputParameter(command, "responseCode", responseCode.ResponseCode, DbType.Int32);
                RepositoryUtils.AddInputParameter(command, "description", responseCode.Description, DbType.String);
                RepositoryUtils.AddInputParameter(command, "isDefinite", responseCode.IsDefinite, DbType.Boolean);
                RepositoryUtils.AddInputParameter(command, "isSelectable", responseCode.IsSelectable, DbType.Boolean);
                RepositoryUtils.AddInputParameter(command, "allowAppointment", responseCode.AllowAppointment, DbType.Boolean);
                var insertCount = _retry.RetryNonQuery(command);
                // Logs the affected-row count returned by RetryNonQuery, together with the survey
                // id.
                Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", insertCount).Debug("Response codes inserted");
            }
        }

        /// <summary>
        /// Removes every code for the survey on its own connection as one statement, with no
        /// transaction.
        /// </summary>
        public void DeleteSurveyResponseCodes(string surveyId)
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                DeleteResponseCodes(connection, surveyId);
            }
        }

        /// <summary>
        /// Shared by SetResponseCodesForSurvey and DeleteSurveyResponseCodes. It deletes every row
        /// for the survey whatever the code, and logs how many rows were removed.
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

                RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                var deleteCount = _retry.RetryNonQuery(command);
                Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", deleteCount).Debug("Response codes deleted");
            }
        }
    }
}
