/*
 * Gives RawInterviewResults and SyncHistory an integer AUTOINCREMENT primary key, and renames
 * SyncHistory.Successful to SyncResult. UpDomain runs each change as one multi-statement script.
 * Each script drops leftover temp tables, creates the new table, copies the rows with the key
 * omitted so new ids are assigned, swaps the names with two renames, and drops the old table.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2021_Q1_Sprint_03
    {
        /// <summary>
        /// Ids are assigned in insert order and have no link to any earlier row identity. The
        /// leading DROP TABLE IF EXISTS statements let the script run even when a temp table
        /// already exists.
        /// </summary>
        public const string addPrimaryKeyForRawInterviewResults = @"

-- Ensure that there are no temporary tables
DROP TABLE IF EXISTS RawInterviewResultsNewTemp;
DROP TABLE IF EXISTS RawInterviewResultsOldTemp;

CREATE TABLE RawInterviewResultsNewTemp (
    RawInterviewResultId INTEGER NOT NULL,
    InterviewerId TEXT NOT NULL,
    LogTime DATETIME NOT NULL,
    Data TEXT NOT NULL,
    PRIMARY KEY(RawInterviewResultId AUTOINCREMENT)
);

-- Copy all data to new table, RawInterviewResultId will be auto incremented
INSERT INTO RawInterviewResultsNewTemp(InterviewerId, LogTime, Data)
SELECT InterviewerId, LogTime, Data
FROM RawInterviewResults;

-- Switch table names
ALTER TABLE RawInterviewResults RENAME TO RawInterviewResultsOldTemp;
ALTER TABLE RawInterviewResultsNewTemp RENAME TO RawInterviewResults;

DROP TABLE RawInterviewResultsOldTemp;

";

        /// <summary>
        /// Successful is copied by position into SyncResult, and that copy is the whole of the
        /// rename.
        /// </summary>
        public const string addPrimaryKeyForSyncHistoryAndRenameSuccessful = @"

-- Ensure that there are no temporary tables
DROP TABLE IF EXISTS SyncHistoryNewTemp;
DROP TABLE IF EXISTS SyncHistoryOldTemp;

CREATE TABLE SyncHistoryNewTemp (
    SyncHistoryId INTEGER NOT NULL,
	SyncResult BOOLEAN NOT NULL,
    LastSynchronization DATETIME NOT NULL,
    InterviewerId TEXT NULL,
    SurveyId TEXT NULL,
    SyncType TEXT NOT NULL,
    AppVersion INTEGER NULL,
    PRIMARY KEY(SyncHistoryId AUTOINCREMENT)
);

-- Copy all data to new table, SyncHistoryId will be auto incremented
INSERT INTO SyncHistoryNewTemp(SyncResult, LastSynchronization, InterviewerId, SurveyId, SyncType, AppVersion)
SELECT Successful, LastSynchronization, InterviewerId, SurveyId, SyncType, AppVersion
FROM SyncHistory;

-- Switch table names
ALTER TABLE SyncHistory RENAME TO SyncHistoryOldTemp;
ALTER TABLE SyncHistoryNewTemp RENAME TO SyncHistory;

DROP TABLE SyncHistoryOldTemp;


";

        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(addPrimaryKeyForRawInterviewResults);

            db.ExecSQL(addPrimaryKeyForSyncHistoryAndRenameSuccessful);
        }
    }
}
