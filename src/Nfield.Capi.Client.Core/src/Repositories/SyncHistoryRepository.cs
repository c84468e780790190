/*
 * Stores and reads sync history records in the SyncHistory table of the current domain database.
 * Each public member opens its own connection and command, binds its values as parameters and
 * disposes both before returning. Every query selects the same six columns in the same order, so
 * ResultFromReader can turn any row into a SyncHistory by column index. StoreData writes the sync
 * type as its enum name and the time as a UTC string, and ResultFromReader reads both back. The
 * two lookup methods pick the newest row whose SurveyId is null or empty, optionally narrowed to
 * one interviewer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using TordeRia;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using TordeRia.DependencyInjection;
using Serilog;
using TordeRia.Logging;
using TordeRia.Nfield;
using SyncType = TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType;
using TordeRia.Utilities;

namespace Nfield.Capi.Client.Core.Repositories
{
    [ExcludeFromCodeCoverage]
    [Binding(typeof(ISyncHistoryRepository))]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Break up in smaller classes.")]
    public class SyncHistoryRepository : RepositoryBase, ISyncHistoryRepository
    {
        /// <summary>
        /// Retry wrapper used when reading the full history and when inserting; the two lookup
        /// methods run their readers on the command directly.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SyncHistoryRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            // A null retry wrapper is rejected here, so the members below can use _retry without
            // checking it.
            Ensure.ArgumentNotNull(retry, "retry");

            _retry = retry;
        }

        /// <summary>
        /// Runs a new query on every access and returns a fresh list, so callers never share
        /// results between reads; an empty table gives an empty list, not null.
        /// </summary>
        public IEnumerable<SyncHistory> SyncHistory
        {
            get
            {
                List<SyncHistory> syncHistoryList = new List<SyncHistory>();

                using (var cnn = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = @"
                        SELECT
                            SyncResult,
                            LastSynchronization,
                            InterviewerId,
                            SurveyId,
                            SyncType,
                            AppVersion
                        FROM
                            SyncHistory";

                    using (var reader = _retry.RetryReader(cmd))
                    {
                        SyncHistory history;
                        // Each ResultFromReader call advances the reader by one row and returns
                        // null once no row is left, which ends the loop.
                        while ((history = ResultFromReader(reader)) != null)
                        {
                            syncHistoryList.Add(history);
                        }
                    }
                }

                return syncHistoryList;
            }
        }

        /// <summary>
        /// Returns the newest row with an OK result and no survey id, or null when no such row
        /// exists; a null or empty interviewerId leaves out the interviewer filter and searches
        /// every interviewer's rows.
        /// </summary>
        public SyncHistory GetLastSuccessfulFullSync(string interviewerId)
        {
            SyncHistory result;

            using (var cnn = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = cnn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                if (string.IsNullOrEmpty(interviewerId))
                {
                    // The @empty parameter lets rows stored with an empty SurveyId match as well
                    // as rows stored with NULL.
                    cmd.CommandText = @"
                            SELECT
                                SyncResult,
                                LastSynchronization,
                                InterviewerId,
                                SurveyId,
                                SyncType,
                                AppVersion
                            FROM
                                SyncHistory
                            WHERE
                                SyncResult = @syncResult AND
                                (SurveyId IS NULL OR
                                    SurveyId = @empty)
                            ORDER BY
                                LastSynchronization DESC
                            LIMIT 1";
                }
                else
                {
                    cmd.CommandText = @"
                            SELECT
                                SyncResult,
                                LastSynchronization,
                                InterviewerId,
                                SurveyId,
                                SyncType,
                                AppVersion
                            FROM
                                SyncHistory
                            WHERE
                                SyncResult = @syncResult AND
                                (SurveyId IS NULL OR
                                    SurveyId = @empty) AND
                                InterviewerId = @interviewerId
                            ORDER BY
                                LastSynchronization DESC
                            LIMIT 1";

                    // Only this query mentions @interviewerId, so the parameter is bound in this
                    // branch alone.
                    cmd.AddInputParameter("interviewerId", interviewerId, DbType.String);
                }

                // The result code is compared as its integer value, matching how StoreData writes
                // SyncResult.
                cmd.AddInputParameter("syncResult", (int)SyncResultCode.OK, DbType.Int32);
                cmd.AddInputParameter("empty", string.Empty, DbType.String);

                // With LIMIT 1 the reader holds at most one row, so a single ResultFromReader call
                // gives either that row or null.
                using (var reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    result = ResultFromReader(reader);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts one row per call and does no duplicate check, so storing the same record twice
        /// gives two rows.
        /// </summary>
        public void StoreData(SyncHistory syncHistory)
        {
            Ensure.ArgumentNotNull(syncHistory, "syncHistory");

            Log.WithCustomProperty("SurveyId", syncHistory.SurveyId).Debug("Add item to sync history");

            using (var cnn = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = cnn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                        INSERT INTO
                            SyncHistory
                        (
                            SyncResult,
                            LastSynchronization,
                            InterviewerId,
                            SurveyId,
                            SyncType,
                            AppVersion)
                        VALUES (
                            @syncResult,
                            @lastSynchronization,
                            @interviewerId,
                            @surveyId,
                            @syncType,
                            @appVersion)";

                cmd.AddInputParameter("syncResult", syncHistory.SyncResult, DbType.Int32);
                // Stored as a UTC string, which ResultFromReader parses back with
                // DateTimeParser.FromIso8601; the ORDER BY in the lookups compares this stored
                // text.
                cmd.AddInputParameter("lastSynchronization", syncHistory.LastSynchronization.ToUtcString(), DbType.String);
                cmd.AddInputParameter("interviewerId", syncHistory.InterviewerId, DbType.String);
                cmd.AddInputParameter("surveyId", syncHistory.SurveyId, DbType.String);
                // The enum name is stored rather than its number; renaming an enum member makes
                // rows written before the rename read back as SyncType.None.
                cmd.AddInputParameter("syncType", syncHistory.SyncType.ToString(), DbType.String);
                cmd.AddInputParameter("appVersion", syncHistory.AppVersion, DbType.Int32);

                // The affected-row count is only logged; it is not checked or returned.
                var nChanged = _retry.RetryNonQuery(cmd);

                Log.WithCustomProperty("SurveyId", syncHistory.SurveyId)
                   .WithCustomProperty("count", nChanged)
                   .Debug("Sync histories inserted");
            }
        }

        /// <summary>
        /// Reads the next row and maps it by position: 0 result code, 1 time, 2 interviewer, 3
        /// survey, 4 sync type, 5 app version. Any query that uses it must select the columns in
        /// this order. Returns null when the reader has no further row.
        /// </summary>
        private static SyncHistory ResultFromReader(IDataReader reader)
        {
            SyncHistory syncHistory = null;

            if (reader.Read())
            {
                SyncType syncType;

                // A sync type name that does not parse, for example one written by a different
                // enum definition, becomes SyncType.None instead of throwing.
                if (!Enum.TryParse(reader.GetString(4), out syncType))
                {
                    syncType = SyncType.None;
                }

                // The version column is read with 0 as its fallback value.
                syncHistory = new SyncHistory
                {
                    SyncResult = (SyncResultCode)reader.GetInt32(0),
                    LastSynchronization = DateTimeParser.FromIso8601(reader.GetString(1)),
                    InterviewerId = reader.GetStringColumn(2),
                    SurveyId = reader.GetStringColumn(3),
                    SyncType = syncType,
                    AppVersion = reader.GetInt32Column(5, 0),
                };
            }

            return syncHistory;
        }

        /// <summary>
        /// Looks at the newest row with no survey id, whatever its result, and returns it only if
        /// that sync did not succeed. An older failure followed by a newer success therefore gives
        /// null, not the older failure.
        /// </summary>
        public SyncHistory GetLastUnsuccessfulFullSync(string interviewerId)
        {
            SyncHistory result;

            using (var cnn = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = cnn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                if (string.IsNullOrEmpty(interviewerId))
                {
                    // Unlike the successful-sync query, there is no SyncResult filter, so the
                    // newest row is chosen first and its result is checked afterwards.
                    cmd.CommandText = @"
                            SELECT
                                SyncResult,
                                LastSynchronization,
                                InterviewerId,
                                SurveyId,
                                SyncType,
                                AppVersion
                            FROM
                                SyncHistory
                            WHERE
                                 (SurveyId IS NULL OR
                                    SurveyId = @empty)
                            ORDER BY
                                LastSynchronization DESC
                            LIMIT 1";
                }
                else
                {
                    cmd.CommandText = @"
                            SELECT
                                SyncResult,
                                LastSynchronization,
                                InterviewerId,
                                SurveyId,
                                SyncType,
                                AppVersion
                            FROM
                                SyncHistory
                            WHERE
                                (SurveyId IS NULL OR
                                    SurveyId = @empty) AND
                                InterviewerId = @interviewerId
                            ORDER BY
                                LastSynchronization DESC
                            LIMIT 1";

                    cmd.AddInputParameter("interviewerId", interviewerId, DbType.String);
                }

                cmd.AddInputParameter("empty", string.Empty, DbType.String);

                using (var reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    result = ResultFromReader(reader);
                }
            }

            // If no row matched, result is null, the lifted comparison is false, and null is
            // returned below. If the newest row is OK, null is returned here. Only a newest row
            // with another result code reaches the final return.
            if (result?.SyncResult == SyncResultCode.OK)
            {
                return null;
            }

            return result;
        }
    }
}
