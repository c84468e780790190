/*
 * Rewrites every LastSynchronization value in SyncHistory into the string produced by ToUtcString,
 * using two passes over one connection. The first pass reads all Id and timestamp pairs into a
 * dictionary. Only after that command's block has ended does the second pass run one parameterised
 * UPDATE per Id, building its parameters through AddParameter.
 */
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Entities;
using Nfield.Migrations;
using Nfield.Services.Entities;
using TordeRia.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.Migrations
{
	/// <summary>
	/// CAPI migration scripts updating LastSynchronization field in SyncHistory table from local time to UTC time.
	/// </summary>
	internal static class CAPI_2013_Q4_Sprint_07_Bugfix
	{
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)")]
        public static void Up(IDbConnection db)
        {
            // Get data
            var idToUtcTime = new Dictionary<string, string>();
            using (IDbCommand command = db.CreateCommand())
            {
                command.CommandText = @"SELECT Id, LastSynchronization FROM SyncHistory";
                IDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    string id = reader.GetString(0);
                    // Values are parsed with the invariant culture, so the stored text must be in
                    // a form that culture accepts. Text that does not parse throws FormatException
                    // and stops the migration before any row is updated.
                    DateTime dateTime = DateTime.Parse(reader.GetString(1), CultureInfo.InvariantCulture);
                    // A duplicate Id makes Dictionary.Add throw, again before any update runs. An
                    // empty table leaves the dictionary empty, and the second pass does nothing.
                    idToUtcTime.Add(id, dateTime.ToUtcString());
                }
            }

            // Update local with UTC
            foreach (var pair in idToUtcTime)
            {
                using (IDbCommand updateCommand = db.CreateCommand())
                {
                    updateCommand.CommandText = "Update SyncHistory SET LastSynchronization = @lastSynchronization WHERE Id = @id";
                    AddParameter(updateCommand, "@lastSynchronization", pair.Value);
                    AddParameter(updateCommand, "@id", pair.Key);
                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        private static void AddParameter(IDbCommand command, string name, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // Null is replaced by DBNull.Value, the ADO.NET marker for a database NULL.
            parameter.Value = value ?? (object)DBNull.Value;
            command.Parameters.Add(parameter);
        }
	}
}
