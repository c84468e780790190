/*
 * Rewrites every SyncHistory.LastSynchronization value into the text form produced by ToUtcString.
 * Up reads all rows in a first pass, collecting each row's text Id and re-formatted date. It then
 * issues one parameterized UPDATE per collected row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using TordeRia.Nfield;
using TordeRia.Utilities;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2013_Q4_Sprint_07_Bugfix
    {
        public static void Up(IDbConnection db)
        {
            // Values are gathered here and written back in a separate pass, so no UPDATE runs
            // while the reader over SyncHistory is still being read.
            var kvps = new Dictionary<string, string>();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT Id, LastSynchronization FROM SyncHistory";
                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    var id = reader.GetString(0);
                    // Parsing uses the invariant culture, so the stored text must be in a
                    // culture-independent form. Text that does not parse throws and stops the
                    // migration partway.
                    var date = DateTime.Parse(reader.GetString(1), CultureInfo.InvariantCulture);
                    kvps.Add(id, date.ToUtcString());
                }
            }

            foreach (var kvp in kvps)
            {
                using (var updateCmd = db.CreateCommand())
                {
                    updateCmd.CommandText = "Update SyncHistory SET LastSynchronization = @lastSynchronization WHERE Id = @id";
                    AddParameter(updateCmd, "@lastSynchronization", kvp.Value);
                    AddParameter(updateCmd, "@id", kvp.Key);
                    updateCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Wraps the provider-neutral steps for adding a named parameter, so each UPDATE above
        /// needs one call per value.
        /// </summary>
        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }
    }
}
