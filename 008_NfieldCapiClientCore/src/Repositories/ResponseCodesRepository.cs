/*
 * Reads and replaces the response code list kept in the current domain database's ResponseCodes
 * table. Reading keeps only codes of 200 and above and returns them as a fully built list, so the
 * connection is already closed when the caller iterates. Replacing opens one connection and begins
 * a transaction. It then deletes every existing row and inserts the given codes one by one through
 * the private helpers on that same connection, and finally commits. Every command goes through the
 * retry wrapper, and its affected row count is logged at debug level.
 */
using System.Collections.Generic;
using System.Data;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    [Binding(typeof(IResponseCodesRepository))]
    public class ResponseCodesRepository : RepositoryBase, IResponseCodesRepository
    {
        private readonly ICapiRepositoryRetry _retry;

        public ResponseCodesRepository(ILogger logger, IDatabaseRegistry databaseRegistry,ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");
            _retry = retry;
        }

        public IEnumerable<ResponseCode> FetchResponseCodesForDomain()
        {
            // Filled completely while the reader is open; an empty table, or one with no code of
            // 200 or more, yields an empty list rather than null.
            var list = new List<ResponseCode>();
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // The filter is inclusive: a code of 199 is left out and 200 is returned.
                    cmd.CommandText = @"
                        SELECT
                            ResponseCode, Description
                        FROM
                            ResponseCodes
                        WHERE
                            ResponseCode >= 200";

                    using (var reader = _retry.RetryReader(cmd))
                    {
                        while (reader.Read())
                        {
                            // Columns are looked up by name. Description is read through the
                            // GetStringColumn extension rather than GetString.
                            list.Add(new ResponseCode
                                {
                                    Code = reader.GetInt32(reader.GetOrdinal("ResponseCode")),
                                    Description = reader.GetStringColumn(reader.GetOrdinal("Description"))
                                });
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Replaces the whole table with the given codes; an empty sequence leaves the table empty
        /// once the delete has run.
        /// </summary>
        public void SetResponseCodesForDomain(IEnumerable<ResponseCode> responseCodes)
        {
            Ensure.ArgumentNotNull(responseCodes, "responseCodes");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                var transaction = connection.BeginTransaction();

                // The delete must come before the inserts, or old codes would remain alongside the
                // new ones.
                DeleteResponseCodes(connection);
                
                foreach (var responseCode in responseCodes)
                {
                    AddResponseCode(connection, responseCode);
                }

                // Reached only if the delete and every insert returned without throwing.
                transaction.Commit();
            }
        }


        /// <summary>
        /// Expects the open connection passed in by SetResponseCodesForDomain and issues one INSERT
        /// per code, so n codes mean n commands and n debug log lines.
        /// </summary>
        private void AddResponseCode(IDbConnection connection, ResponseCode responseCode)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                    INSERT INTO
                        ResponseCodes
                    (
                        ResponseCode,
                        Description)
                    VALUES (
                        @responseCode,
                        @description)";

                cmd.AddInputParameter("responseCode", responseCode.Code, DbType.Int32);
                cmd.AddInputParameter("description", responseCode.Description, DbType.String);
                     
                int numberInserted = _retry.RetryNonQuery(cmd);

                Log.WithCustomProperty("Count", numberInserted).Debug("Response codes inserted");
            }
        }

        /// <summary>
        /// Uses the caller's open connection and removes all rows, including codes below 200 that
        /// FetchResponseCodesForDomain never returns.
        /// </summary>
        private void DeleteResponseCodes(IDbConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"DELETE FROM ResponseCodes";

                int numberDeleted = _retry.RetryNonQuery(cmd);

                Log.WithCustomProperty("Count", numberDeleted).Debug("Response codes deleted");
            }
        }
    }
}
