/*
 * Stores and reads sync history records in the SyncHistory table of the current domain database,
 * opening a new connection for every call. StoreData writes one record per call, turning the
 * timestamp into a UTC string and the sync type into its enum name. ResultFromReader turns each
 * row back into a SyncHistory, so every query must select the six columns in the order that method
 * reads them. The SyncHistory property returns every stored row, while GetLastSuccessfulFullSync
 * returns the newest successful row that has no survey id, optionally for one interviewer.
 */
using System.Collections.Generic;
using System.Data;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Utilities;
using Serilog;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;

namespace Nfield.Capi.Client.Core.Repositories
{
    [Binding(typeof(ISyncHistoryRepository))]
    public class SyncHistoryRepository : RepositoryBase, ISyncHistoryRepository
    {
        /// <summary>
        /// The SyncHistory getter and StoreData take their reader and row count from this instead
        /// of executing the command themselves.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SyncHistoryRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");

            _retry = retry;
        }

        /// <summary>
        /// Reads the whole table on each access, with no filter or order, and returns a fully built
        /// list. The reader and connection are therefore already closed when the caller enumerates,
        /// and an empty table gives an empty list, not null.
        /// </summary>
        public IEnumerable<SyncHistory> SyncHistory
        {
            get
            {
                var syncHistories = new List<SyncHistory>();

                using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
                {
                    connection.Open();

                    using (IDbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = @"
                        SELECT
                            Successful,
                            LastSynchronization,
                            InterviewerId,
                            SurveyId,
                            SyncType,
                            AppVersion
                        FROM
                            SyncHistory";

                        using (IDataReader reader = _retry.RetryReader(command))
                        {
                            // ResultFromReader advances the reader one row per call and returns
                            // null once rows run out, which ends the loop. For example, three rows
                            // give three calls that add items and a fourth call that returns null.
                            for (SyncHistory history; (history = ResultFromReader(reader)) != null; )
                            {
                                syncHistories.Add(history);
                            }
                        }
                    }
                }

                return syncHistories;
            }
        }

        /// <summary>
        /// A full sync here is a successful row whose SurveyId is null or an empty string. With a
        /// null or empty interviewerId the first query applies no interviewer filter, so the newest
        /// such row of any interviewer is returned; otherwise only that interviewer's rows count.
        /// Returns null when nothing matches.
        /// </summary>
        public SyncHistory GetLastSuccessfulFullSync(string interviewerId)
        {
            SyncHistory syncHistory;

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    if (string.IsNullOrEmpty(interviewerId))
                    {
                        command.CommandText = @"
                            SELECT
                                Successful,
                                LastSynchronization,
                                InterviewerId,
                                SurveyId,
                                SyncType,
                                AppVersion
                            FROM
                                SyncHistory
                            WHERE
                                Successful = @successful AND
                                (SurveyId IS NULL OR
                                    SurveyId = @empty)
                            ORDER BY
                                LastSynchronization DESC
                            LIMIT 1";
                    }
                    else
                    {
                        command.CommandText = @"
                            SELECT
                                Successful,
                                LastSynchronization,
                                InterviewerId,
                                SurveyId,
                                SyncType,
                                AppVersion
                            FROM
                                SyncHistory
                            WHERE
                                Successful = @successful AND
                                (SurveyId IS NULL OR
                                    SurveyId = @empty) AND
                                InterviewerId = @interviewerId
                            ORDER BY
                                LastSynchronization DESC
                            LIMIT 1";

                        command.AddInputParameter("interviewerId", interviewerId, DbType.String);
                    }

                    command.AddInputParameter("successful", true, DbType.Boolean);
                    // Bound to string.Empty so that SurveyId = @empty matches rows stored with an
                    // empty survey id, while IS NULL matches rows where it is null.
                    command.AddInputParameter("empty", string.Empty, DbType.String);

                    // LIMIT 1 already leaves at most one row, and ResultFromReader reads only the
                    // first, giving null on an empty result.
                    using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        syncHistory = ResultFromReader(reader);
                    }
                }
            }

            return syncHistory;
        }

        public void StoreData(SyncHistory syncHistory)
        {
            Ensure.ArgumentNotNull(syncHistory, "syncHistory");

            Log.WithCustomProperty("SurveyId", syncHistory.SurveyId).Debug("Add item to sync history");

            using (IDbConnection connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        INSERT INTO
                            SyncHistory
                        (
                            Successful,
                            LastSynchronization,
                            InterviewerId,
                            SurveyId,
                            SyncType,
                            AppVersion)
                        VALUES (
                            @successful,
                            @lastSynchronization,
                            @interviewerId,
                            @surveyId,
                            @syncType,
                            @appVersion)";
                    command.AddInputParameter("successful", syncHistory.Successful, DbType.Boolean);
                    // The time is stored as text and read back by ResultFromReader with
                    // DateTimeParser.FromIso8601, so the two formats must stay compatible for a
                    // round trip.
                    command.AddInputParameter("lastSynchronization", syncHistory.LastSynchronization.ToUtcString(), DbType.String);
                    command.AddInputParameter("interviewerId", syncHistory.InterviewerId, DbType.String);
                    command.AddInputParameter("surveyId", syncHistory.SurveyId, DbType.String);
                    // The sync type is stored by enum name, which ResultFromReader parses back;
                    // renaming an enum member leaves older rows unmatched, and they read as the
                    // default sync type.
                    command.AddInputParameter("syncType", syncHistory.SyncType.ToString(), DbType.String);
                    command.AddInputParameter("appVersion", syncHistory.AppVersion, DbType.Int32);

                    var numberOfRowsInserted = _retry.RetryNonQuery(command);
                    Log.WithCustomProperty("SurveyId", syncHistory.SurveyId).WithCustomProperty("Count", numberOfRowsInserted).Debug("Sync histories inserted");
                }
            }
        }

        /// <summary>
        /// Reads the next row by fixed ordinal, 0 Successful through 5 AppVersion, matching the
        /// SELECT lists above. If the reader has no further row it returns null instead of
        /// throwing.
        /// </summary>
        private static SyncHistory ResultFromReader(IDataReader reader)
        {
            SyncHistory result = null;
            if (reader.Read())
            {
                SyncType syncType;
                // Text that TryParse cannot match falls back to default(SyncType), so one odd row
                // does not stop the read.
                if (!global::System.Enum.TryParse(reader.GetString(4), out syncType))
                    syncType = default(SyncType);

                result = new SyncHistory
                {
                    Successful = reader.GetBoolean(0),
                    LastSynchronization = global::TordeRia.Nfield.DateTimeParser.FromIso8601(reader.GetString(1)),
                    InterviewerId = reader.GetStringColumn(2),
                    SurveyId = reader.GetStringColumn(3),
                    SyncType = syncType,
                    AppVersion = reader.GetInt32Column(5)
                };
            }

            return result;
        }
    }
}
