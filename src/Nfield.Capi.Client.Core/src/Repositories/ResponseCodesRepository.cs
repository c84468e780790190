/*
 * Reads and replaces the response code list stored in the ResponseCodes table of the current
 * domain database. Reads open a connection, run a SELECT through the retry helper and map each row
 * to a ResponseCodeModel, reading the three flag columns as nullable booleans. Replacement shares
 * one connection and transaction between the private delete and insert helpers. All rows are
 * deleted first, then each supplied code is inserted, and Commit is called only after the loop
 * finishes. Every write logs its affected-row count at debug level.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// Excluded from coverage measurement and registered against IResponseCodesRepository for
    /// dependency injection.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Binding(typeof(IResponseCodesRepository))]
    public class ResponseCodesRepository :  RepositoryBase, IResponseCodesRepository
    {
        private readonly ICapiRepositoryRetry _retry;

        public ResponseCodesRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");
            _retry = retry;
        }

        /// <summary>
        /// Returns a fully built list, so the connection is already closed when the caller
        /// enumerates; an empty result gives an empty list, never null.
        /// </summary>
        public IEnumerable<ResponseCodeModel> FetchResponseCodesForDomain()
        {
            var codes = new List<ResponseCodeModel>();

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // Only codes of 200 and above are listed; a stored code 150, for example, is
                // skipped here but is still returned by GetSingleResponseCode, which has no such
                // filter.
                command.CommandText = @"
                        SELECT
                            ResponseCode,
                            Description,
                            IsDefinite,
                            IsSelectable,
                            AllowAppointment
                        FROM
                            ResponseCodes
                        WHERE
                            ResponseCode >= 200";

                using (var reader = _retry.RetryReader(command))
                {
                    while (reader.Read())
                    {
                        // ResponseCode must hold a value, since GetInt32 reads it directly;
                        // Description goes through GetStringColumn, while the three flags may come
                        // back null.
                        codes.Add(new ResponseCodeModel
                                  {
                                      Code = reader.GetInt32(reader.GetOrdinal("ResponseCode")),
                                      Description = reader.GetStringColumn(reader.GetOrdinal("Description")),
                                      IsDefinite = reader.GetNullableBoolean("IsDefinite"),
                                      IsSelectable = reader.GetNullableBoolean("IsSelectable"),
                                      AllowAppointment = reader.GetNullableBoolean("AllowAppointment")
                                  });
                    }
                }
            }

            return codes;
        }

        /// <summary>
        /// Replaces the whole stored set with responseCodes; an empty sequence leaves the table
        /// empty, and the sequence is enumerated once while the transaction is open.
        /// </summary>
        public void SetResponseCodesForDomain(IEnumerable<ResponseCodeModel> responseCodes)
        {
            Ensure.ArgumentNotNull(responseCodes, "responseCodes");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                // Commit is reached only after the delete and every insert have returned without
                // throwing.
                var transaction = connection.BeginTransaction();

                // Deleting first means codes absent from the new sequence disappear instead of
                // remaining alongside the new ones.
                DeleteResponseCodes(connection);
                foreach (var responseCode in responseCodes)
                {
                    AddResponseCode(connection, responseCode);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Looks up one code without the 200-and-above filter; returns null when no row matches,
        /// and if several rows share the code, the last one read wins.
        /// </summary>
        public ResponseCodeModel GetSingleResponseCode(int code)
        {
            ResponseCodeModel responseCodeModel = null;

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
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
                            ResponseCodes
                        WHERE
                            ResponseCode = @code";
                
                // Bound as Int32 to fill the @code placeholder.
                command.AddInputParameter("code", code, DbType.Int32);

                using (var reader = _retry.RetryReader(command))
                {
                    while (reader.Read())
                    {
                        responseCodeModel = new ResponseCodeModel
                                            {
                                                Code =reader.GetInt32(reader.GetOrdinal("ResponseCode")),
                                                Description = reader.GetStringColumn(reader.GetOrdinal("Description")),
                                                IsDefinite = reader.GetNullableBoolean("IsDefinite"),
                                                IsSelectable = reader.GetNullableBoolean("IsSelectable"),
                                                AllowAppointment = reader.GetNullableBoolean("AllowAppointment")
                                            };
                    }
                }
            }

            return responseCodeModel;
        }

        /// <summary>
        /// Inserts one model on the caller's connection; it is called only from
        /// SetResponseCodesForDomain, after DeleteResponseCodes has run on that connection.
        /// </summary>
        private void AddResponseCode(IDbConnection connection, ResponseCodeModel responseCode)
        {
            using (var command = connection.CreateCommand())
            {      
                command.CommandType = CommandType.Text;
                
                command.CommandText = @"
                    INSERT INTO
                        ResponseCodes
                    (
                        ResponseCode,
                        Description,
                        IsDefinite,
                        IsSelectable,
                        AllowAppointment)
                    VALUES (
                        @responseCode,
                        @description,
                        @isDefinite,
                        @isSelectable,
                        @allowAppointment)";
                
                command.AddInputParameter("responseCode", responseCode.Code, DbType.Int32);
                command.AddInputParameter("description", responseCode.Description, DbType.String);
                // Flags are bound as Boolean, mirroring the nullable boolean reads in the fetch
                // methods.
                command.AddInputParameter("isDefinite", responseCode.IsDefinite, DbType.Boolean);
                command.AddInputParameter("isSelectable", responseCode.IsSelectable, DbType.Boolean);
                command.AddInputParameter("allowAppointment", responseCode.AllowAppointment, DbType.Boolean);

                // Logged once per insert, so replacing with three codes writes three debug
                // entries, each normally with count 1.
                var rowsAffected = _retry.RetryNonQuery(command);
                Log.WithCustomProperty("count", rowsAffected).Debug("Response codes inserted");
            }
        }

        /// <summary>
        /// Deletes every response code, including those below 200 that FetchResponseCodesForDomain
        /// never returns.
        /// </summary>
        private void DeleteResponseCodes(IDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "DELETE FROM ResponseCodes";

                var rowsAffected = _retry.RetryNonQuery(command);

                Log.WithCustomProperty("count", rowsAffected).Debug("Response codes deleted");
            }
        }
    }
}
