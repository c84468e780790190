/*
 * Stores, updates, deletes and reads interview result rows in the InterviewResults table of
 * whatever database DatabaseRegistry reports as the current domain database. That database is
 * looked up again on every call, and each operation opens its own connection. Every write goes
 * through the injected retry helper, whose affected-row count is then written to the debug log;
 * most reads go through its reader variant, and one shared mapping routine turns each row into an
 * InterviewResult. IsModified works as a change flag: inserts and full updates set it to 1, and
 * MarkAsUnmodified clears it for a whole survey or for one interview. Rows with IsIntermediate = 1
 * and ResumeData present are what FindPausedInterview looks for, while the delete methods can be
 * limited to rows with IsIntermediate = 0. Only UpdateResults groups several statements in one
 * transaction; every other method runs a single statement.
 */
namespace Nfield.Capi.Client.Core.Repositories
{
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using Nfield.Capi.Client.Core.DataAccess;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Model;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield.Models;

    using Serilog;

    /// <summary>
    /// The binding attribute names IInterviewResultsRepository as the interface this class is
    /// registered for, and the class is left out of coverage measurement.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [BindingAttribute(typeof(IInterviewResultsRepository))]
    public class InterviewResultsRepository : RepositoryBase, IInterviewResultsRepository
    {
        #region Fields

        /// <summary>
        /// Runs every write in this class through RetryNonQuery, which returns the affected-row
        /// count, and most queries through RetryReader; only the two size methods call
        /// ExecuteScalar directly and bypass it.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The logger and database registry go to RepositoryBase, which exposes them as Log and
        /// DatabaseRegistry; only the retry helper is kept here.
        /// </summary>
        public InterviewResultsRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            // Rejects a missing retry helper when the object is built, because every write method
            // would otherwise fail later when it reaches _retry.
            Ensure.ArgumentNotNull(retry, "retry");

            _retry = retry;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// A null or empty surveyId returns at once, with no statement run and nothing logged. With
        /// deleteOnlyFinalResults true, rows with IsIntermediate = 1 survive, so a paused interview
        /// of that survey is kept; with false, every row of the survey goes.
        /// </summary>
        public void DeleteResultsForSurvey(string surveyId, bool deleteOnlyFinalResults)
        {
            if (string.IsNullOrEmpty(surveyId))
            {
                return;
            }

            // Each call opens a fresh connection, and the using blocks dispose the command and
            // connection even when the retry helper throws.
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                if (deleteOnlyFinalResults)
                {
                    cmd.CommandText =
                        @"
                            DELETE FROM
                                InterviewResults
                            WHERE
                                SurveyId = @surveyId AND
                                IsIntermediate = 0";
                }
                else
                {
                    cmd.CommandText =
                        @"
                            DELETE FROM
                                InterviewResults
                            WHERE
                                SurveyId = @surveyId";
                }

                cmd.CommandType = CommandType.Text;

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);

                // A count of zero is only logged and is not treated as an error, so deleting a
                // survey that has no results is harmless.
                var count = _retry.RetryNonQuery(cmd);

                Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", count).Debug(
                    "Interview results deleted");
            }
        }

        /// <summary>
        /// Passing a null interviewId makes the two-argument overload clear IsModified on every row
        /// of the survey.
        /// </summary>
        public void MarkAsUnmodified(string surveyId)
        {
            this.MarkAsUnmodified(surveyId, null);
        }

        /// <summary>
        /// Only a null interviewId means the whole survey. An empty string is not null, so the
        /// InterviewId filter is still appended and matches only rows whose InterviewId is the
        /// empty string.
        /// </summary>
        public void MarkAsUnmodified(string surveyId, string interviewId)
        {
            if (string.IsNullOrEmpty(surveyId))
            {
                return;
            }

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                var commandText = @"
                            UPDATE
                                InterviewResults
                            SET
                                IsModified=0
                            WHERE
                                SurveyId=@surveyId";

                // The interviewId parameter is added in the same branch that appends the clause
                // referencing it, so the command never carries a placeholder without a value, or a
                // value without a placeholder.
                if (interviewId != null)
                {
                    commandText += @"
                            AND InterviewId=@interviewId";

                    cmd.AddInputParameter("interviewId", interviewId, DbType.String);
                }

                cmd.CommandText = commandText;
                cmd.CommandType = CommandType.Text;

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);

                var count = _retry.RetryNonQuery(cmd);

                // The survey-wide case logs the affected count, while the single-interview case
                // logs the interview id instead of the count.
                if (interviewId == null)
                {
                    Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", count).Debug(
                        "Interview results marked as unmodified");
                }
                else
                {
                    Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("interviewId", interviewId).Debug(
                        "Interview resultmarked as unmodified");
                }
            }
        }

        /// <summary>
        /// Sets only SurveyETag on the row that matches both the survey and the interview, and
        /// leaves IsModified and every other column as they are. A null or empty surveyId returns
        /// silently, but interviewId is not checked here.
        /// </summary>
        public void StoreSurveyETag(string surveyId, string interviewId, long? surveyETag)
        {
            if (string.IsNullOrEmpty(surveyId))
            {
                return;
            }

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = @"
                            UPDATE
                                InterviewResults
                            SET
                                SurveyETag=@surveyETag
                            WHERE
                                SurveyId=@surveyId AND InterviewId=@interviewId";
                cmd.CommandType = CommandType.Text;

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);
                cmd.AddInputParameter("interviewId", interviewId, DbType.String);
                cmd.AddInputParameter("surveyETag", surveyETag, DbType.Int64);

                // The count is logged, not checked, so an ETag stored for a row that does not
                // exist only shows up as count 0 in the debug log.
                var count = _retry.RetryNonQuery(cmd);

                Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", count).Debug(
                    "Interview results updated");
            }
        }

        /// <summary>
        /// Inserts one new row for the given result. IsModified is always written as 1 whatever the
        /// object holds, so a freshly added result counts as changed until MarkAsUnmodified clears
        /// it. No check for an existing row with the same InterviewId is made here.
        /// </summary>
        public void AddResult(InterviewResult interviewResult)
        {
            Ensure.ArgumentNotNull(interviewResult, "interviewResult");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                // The column list and the VALUES list run in the same order. Every @name
                // placeholder must have a matching AddInputParameter call below, so adding a
                // column means touching the column list, the VALUES list and the parameters
                // together.
                cmd.CommandText = @"
                        INSERT INTO
                            InterviewResults
                        (
                            DomainId,
                            SurveyId, 
                            InterviewId, 
                            Reason, 
                            ClosedAnswerData, 
                            OpenEndedAnswerData, 
                            ResumeData, 
                            QuotaLevels, 
                            InterviewerId, 
                            PartialSyncDone, 
                            IsTest, 
                            IsModified,
                            SamplingPointId, 
                            AddressId,
                            IsIntermediate,
                            LastContactDate, 
                            SurveyETag,
                            ParaData,
                            InterviewMetadataSignature,
                            ClosedAnswerDataSignature, 
                            OpenEndedAnswerDataSignature,
                            ParaDataSignature,
                            ResumeDataSignature,
                            AuditLog,
                            AuditLogSignature,
                            OriginalSample,
                            OriginalSampleSignature,
                            OriginalQuota,
                            OriginalQuotaSignature
                            )
                        VALUES (
                            @domainId,
                            @surveyId, 
                            @interviewId, 
                            @reason, 
                            @closedAnswerData, 
                            @openEndedAnswerData, 
                            @resumeData, 
                            @quotaLevels, 
                            @interviewerId, 
                            @partialSyncDone, 
                            @isTest,
                            1,
                            @samplingPointId, 
                            @addressId,
                            @isIntermediate,
                            @lastContactDate, 
                            @surveyETag, 
                            @paraData,
                            @interviewMetadataSignature,
                            @closedAnswerDataSignature, 
                            @openEndedAnswerDataSignature,
                            @paraDataSignature,
                            @resumeDataSignature,
                            @auditLog,
                            @auditLogSignature,
                            @originalSample,
                            @originalSampleSignature,
                            @originalQuota,
                            @originalQuotaSignature)";

                // The DbType of each parameter follows the column's kind: identifiers and
                // JSON-like text as String, Reason as Int32, flags as Boolean, LastContactDate as
                // DateTime, SurveyETag as Int64, and ResumeData and all the signature columns as
                // Binary.
                cmd.AddInputParameter("domainId", interviewResult.DomainId, DbType.String);
                cmd.AddInputParameter("surveyId", interviewResult.SurveyId, DbType.String);
                cmd.AddInputParameter("interviewId", interviewResult.InterviewId, DbType.String);
                cmd.AddInputParameter("reason", interviewResult.Reason, DbType.Int32);
                cmd.AddInputParameter("closedAnswerData", interviewResult.ClosedAnswerData, DbType.String);
                cmd.AddInputParameter("openEndedAnswerData", interviewResult.OpenEndedAnswerData, DbType.String);
                cmd.AddInputParameter("resumeData", interviewResult.ResumeData, DbType.Binary);
                cmd.AddInputParameter("quotaLevels", interviewResult.QuotaLevels, DbType.String);
                cmd.AddInputParameter("interviewerId", interviewResult.InterviewerId, DbType.String);
                cmd.AddInputParameter("partialSyncDone", interviewResult.PartialSyncDone, DbType.Boolean);
                cmd.AddInputParameter("isTest", interviewResult.IsTest, DbType.Boolean);
                cmd.AddInputParameter("samplingPointId", interviewResult.SamplingPointId, DbType.String);
                cmd.AddInputParameter("addressId", interviewResult.AddressId, DbType.String);
                cmd.AddInputParameter("isIntermediate", interviewResult.IsIntermediate, DbType.Boolean);
                cmd.AddInputParameter("lastContactDate", interviewResult.LastContactDate, DbType.DateTime);
                cmd.AddInputParameter("surveyETag", interviewResult.SurveyETag, DbType.Int64);
                cmd.AddInputParameter("paraData", interviewResult.ParaData, DbType.String);
                cmd.AddInputParameter(
                    "interviewMetadataSignature",
                    interviewResult.InterviewMetadataSignature,
                    DbType.Binary);
                cmd.AddInputParameter(
                    "closedAnswerDataSignature",
                    interviewResult.ClosedAnswerDataSignature,
                    DbType.Binary);
                cmd.AddInputParameter(
                    "openEndedAnswerDataSignature",
                    interviewResult.OpenEndedAnswerDataSignature,
                    DbType.Binary);
                cmd.AddInputParameter("paraDataSignature", interviewResult.ParaDataSignature, DbType.Binary);
                cmd.AddInputParameter("resumeDataSignature", interviewResult.ResumeDataSignature, DbType.Binary);
                cmd.AddInputParameter("auditLog", interviewResult.AuditLog, DbType.String);
                cmd.AddInputParameter("auditLogSignature", interviewResult.AuditLogSignature, DbType.Binary);
                cmd.AddInputParameter("originalSample", interviewResult.OriginalSample, DbType.String);
                cmd.AddInputParameter("originalSampleSignature", interviewResult.OriginalSampleSignature, DbType.Binary);
                cmd.AddInputParameter("originalQuota", interviewResult.OriginalQuota, DbType.String);
                cmd.AddInputParameter("originalQuotaSignature", interviewResult.OriginalQuotaSignature, DbType.Binary);

                var count = _retry.RetryNonQuery(cmd);

                Log.WithCustomProperty("SurveyId", interviewResult.SurveyId)
                    .WithCustomProperty("InterviewId", interviewResult.InterviewId)
                    .WithCustomProperty("count", count)
                    .Debug("Interview results inserted");
            }
        }

        /// <summary>
        /// Only rows whose DomainId is still NULL are filled in; rows that already carry a domain
        /// keep it. The null check accepts an empty string, and the affected count is discarded
        /// without logging.
        /// </summary>
        public void UpdateDomainIdForAllResults(string domainId)
        {
            Ensure.ArgumentNotNull(domainId, "domainId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                        UPDATE
                            InterviewResults
                        SET
                            DomainId=@domainId
                        WHERE
                            DomainId IS NULL";
                cmd.AddInputParameter("domainId", domainId, DbType.String);
                _retry.RetryNonQuery(cmd);
            }
        }

        /// <summary>
        /// Copies only the PartialSyncDone flag from the object onto the row with the same
        /// InterviewId; the other fields are ignored and IsModified is left unchanged. This flag
        /// decides which rows GetSizeOfClosedNotSyncedAnswerData counts.
        /// </summary>
        public void UpdatePartialSyncDone(InterviewResult interviewResult)
        {
            Ensure.ArgumentNotNull(interviewResult, "interviewResult");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = @"
                            UPDATE
                                InterviewResults
                            SET
                                PartialSyncDone=@partialSyncDone
                            WHERE
                                InterviewId=@interviewId";
                cmd.CommandType = CommandType.Text;

                cmd.AddInputParameter("interviewId", interviewResult.InterviewId, DbType.String);
                cmd.AddInputParameter("partialSyncDone", interviewResult.PartialSyncDone, DbType.Boolean);

                // No count is read, so a missing row passes without any log entry.
                _retry.RetryNonQuery(cmd);
            }
        }

        /// <summary>
        /// Runs a single full update on its own connection with no transaction. Its count check and
        /// logging come from UpdateInterviewResultCommand.
        /// </summary>
        public void UpdateResult(InterviewResult interviewResult)
        {
            Ensure.ArgumentNotNull(interviewResult, "interviewResult");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                this.UpdateInterviewResultCommand(connection, interviewResult);
            }
        }

        /// <summary>
        /// All updates share one connection and one transaction, and Commit runs only after the
        /// whole sequence has been enumerated. If any update or the enumeration throws, Commit is
        /// never reached. A row count other than one only logs an error and does not stop the loop,
        /// and a null element fails when its properties are read.
        /// </summary>
        public void UpdateResults(IEnumerable<InterviewResult> interviewResults)
        {
            Ensure.ArgumentNotNull(interviewResults, "interviewResults");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var interviewResult in interviewResults)
                {
                    this.UpdateInterviewResultCommand(connection, interviewResult);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Overwrites every stored column of the row found by InterviewId with the object's values,
        /// including SurveyId and DomainId, and always sets IsModified to 1. The command is created
        /// on the connection it is given, so UpdateResult and UpdateResults can share this code.
        /// </summary>
        private void UpdateInterviewResultCommand(IDbConnection connection, InterviewResult interviewResult)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                    UPDATE
                        InterviewResults
                    SET
                        DomainId=@domainId,
                        SurveyId=@surveyId,
                        Reason=@reason,
                        ClosedAnswerData=@closedAnswerData,
                        OpenEndedAnswerData=@openEndedAnswerData,
                        ResumeData=@resumeData,
                        QuotaLevels=@quotaLevels,
                        InterviewerId=@interviewerId,
                        PartialSyncDone=@partialSyncDone,
                        IsTest=@isTest,
                        IsModified=1,
                        SamplingPointId=@samplingPointId,
                        AddressId=@addressId,
                        IsIntermediate=@isIntermediate,
                        LastContactDate=@lastContactDate, 
                        SurveyETag=@surveyETag,                              
                        ParaData=@paraData,
                        InterviewMetadataSignature=@interviewMetadataSignature,
                        ClosedAnswerDataSignature=@closedAnswerDataSignature, 
                        OpenEndedAnswerDataSignature=@openEndedAnswerDataSignature,
                        ParaDataSignature=@paraDataSignature,
                        ResumeDataSignature=@resumeDataSignature,
                        AuditLog=@auditLog,
                        AuditLogSignature=@auditLogSignature,
                        OriginalSample=@originalSample,
                        OriginalSampleSignature=@originalSampleSignature,
                        OriginalQuota=@originalQuota,
                        OriginalQuotaSignature=@originalQuotaSignature
                    WHERE
                        InterviewId=@interviewId";

                cmd.AddInputParameter("domainId", interviewResult.DomainId, DbType.String);
                // InterviewId is used only in the WHERE clause, so this update never changes a
                // row's InterviewId.
                cmd.AddInputParameter("interviewId", interviewResult.InterviewId, DbType.String);
                cmd.AddInputParameter("surveyId", interviewResult.SurveyId, DbType.String);
                cmd.AddInputParameter("reason", interviewResult.Reason, DbType.Int32);
                cmd.AddInputParameter("closedAnswerData", interviewResult.ClosedAnswerData, DbType.String);
                cmd.AddInputParameter("openEndedAnswerData", interviewResult.OpenEndedAnswerData, DbType.String);
                cmd.AddInputParameter("resumeData", interviewResult.ResumeData, DbType.Binary);
                cmd.AddInputParameter("quotaLevels", interviewResult.QuotaLevels, DbType.String);
                cmd.AddInputParameter("interviewerId", interviewResult.InterviewerId, DbType.String);
                cmd.AddInputParameter("partialSyncDone", interviewResult.PartialSyncDone, DbType.Boolean);
                cmd.AddInputParameter("isTest", interviewResult.IsTest, DbType.Boolean);
                cmd.AddInputParameter("samplingPointId", interviewResult.SamplingPointId, DbType.String);
                cmd.AddInputParameter("addressId", interviewResult.AddressId, DbType.String);
                cmd.AddInputParameter("isIntermediate", interviewResult.IsIntermediate, DbType.Boolean);
                cmd.AddInputParameter("lastContactDate", interviewResult.LastContactDate, DbType.DateTime);
                cmd.AddInputParameter("surveyETag", interviewResult.SurveyETag, DbType.Int64);
                cmd.AddInputParameter("paraData", interviewResult.ParaData, DbType.String);
                cmd.AddInputParameter(
                    "interviewMetadataSignature",
                    interviewResult.InterviewMetadataSignature,
                    DbType.Binary);
                cmd.AddInputParameter(
                    "closedAnswerDataSignature",
                    interviewResult.ClosedAnswerDataSignature,
                    DbType.Binary);
                cmd.AddInputParameter(
                    "openEndedAnswerDataSignature",
                    interviewResult.OpenEndedAnswerDataSignature,
                    DbType.Binary);
                cmd.AddInputParameter("paraDataSignature", interviewResult.ParaDataSignature, DbType.Binary);
                cmd.AddInputParameter("resumeDataSignature", interviewResult.ResumeDataSignature, DbType.Binary);
                cmd.AddInputParameter("auditLog", interviewResult.AuditLog, DbType.String);
                cmd.AddInputParameter("auditLogSignature", interviewResult.AuditLogSignature, DbType.Binary);
                cmd.AddInputParameter("originalSample", interviewResult.OriginalSample, DbType.String);
                cmd.AddInputParameter("originalSampleSignature", interviewResult.OriginalSampleSignature, DbType.Binary);
                cmd.AddInputParameter("originalQuota", interviewResult.OriginalQuota, DbType.String);
                cmd.AddInputParameter("originalQuotaSignature", interviewResult.OriginalQuotaSignature, DbType.Binary);

                var count = _retry.RetryNonQuery(cmd);

                Log.WithCustomProperty("SurveyId", interviewResult.SurveyId)
                    .WithCustomProperty("InterviewId", interviewResult.InterviewId)
                    .WithCustomProperty("count", count)
                    .Debug("Interview results updated");

                // Any count other than one is logged as an error: 0 when no row has this
                // InterviewId, because the result was never added, or 2 when several rows share
                // it. The method still returns normally and inserts nothing, so callers must add a
                // result with AddResult before updating it.
                if (count != 1)
                {
                    Log.WithCustomProperty("SurveyId", interviewResult.SurveyId)
                        .WithCustomProperty("InterviewId", interviewResult.InterviewId)
                        .WithCustomProperty("count", count)
                        .Error("Unexpected number of result updates");
                }
            }
        }

        /// <summary>
        /// This overload deletes every row with the interview's id, intermediate rows included.
        /// </summary>
        public void DeleteResult(InterviewResult interviewResult)
        {
            this.DeleteResult(interviewResult, false);
        }

        /// <summary>
        /// Only InterviewId selects the rows; SurveyId from the object is used for logging and is
        /// not part of the filter.
        /// </summary>
        public void DeleteResult(InterviewResult interviewResult, bool deleteOnlyFinalResults)
        {
            Ensure.ArgumentNotNull(interviewResult, "interviewResult");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                        DELETE FROM
                            InterviewResults
                        WHERE
                            InterviewId = @interviewId";

                if (deleteOnlyFinalResults)
                {
                    // The text is appended after the WHERE clause, and its leading space keeps it
                    // apart from the placeholder name. With the flag set, an intermediate row with
                    // this id is kept.
                    cmd.CommandText += " AND IsIntermediate = 0";
                }

                cmd.AddInputParameter("interviewId", interviewResult.InterviewId, DbType.String);

                var count = _retry.RetryNonQuery(cmd);

                Log.WithCustomProperty("SurveyId", interviewResult.SurveyId)
                    .WithCustomProperty("InterviewId", interviewResult.InterviewId)
                    .WithCustomProperty("count", count)
                    .Debug("Interview results deleted");
            }
        }

        /// <summary>
        /// Find the interview result with the specified address id
        /// </summary>
        /// <param name="addressId">The address id</param>
        /// <param name="samplingPointId">The sampling point id</param>
        /// <param name="surveyId">The survey id</param>
        /// <returns>The interview result with the given address id</returns>
        public InterviewResult FindResultByAddressId(string addressId, string samplingPointId, string surveyId)
        {
            // All three ids must be non-empty here. FindPausedInterview, by contrast, accepts a
            // null sampling point or address.
            Ensure.ArgumentNotNullOrEmptyString(addressId, "addressId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                // Plain equality is used, so a row whose SamplingPointId or AddressId is NULL can
                // never match this query.
                cmd.CommandText =
                    @"
                        SELECT 
                            DomainId,
                            SurveyId,
                            InterviewId,
                            Reason,
                            ClosedAnswerData,
                            OpenEndedAnswerData,
                            ResumeData,
                            QuotaLevels,
                            InterviewerId,
                            PartialSyncDone,
                            IsTest,
                            IsModified,
                            SamplingPointId,
                            AddressId,
                            IsIntermediate,
                            LastContactDate, 
                            SurveyETag, 
                            ParaData,
                            InterviewMetadataSignature,
                            ClosedAnswerDataSignature, 
                            OpenEndedAnswerDataSignature,
                            ParaDataSignature,
                            ResumeDataSignature,
                            AuditLog,
                            AuditLogSignature,
                            OriginalSample,
                            OriginalSampleSignature,
                            OriginalQuota,
                            OriginalQuotaSignature
                        FROM
                            InterviewResults 
                        WHERE
                            SurveyId = @surveyId AND 
                            SamplingPointId = @samplingPointId AND
                            AddressId=@addressId";

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);
                cmd.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
                cmd.AddInputParameter("addressId", addressId, DbType.String);

                using (var dataReader = _retry.RetryReader(cmd))
                {
                    // Only the first matching row is mapped, and the query has no ORDER BY, so if
                    // several rows match, which one comes back is up to the database. The method
                    // returns null when nothing matches.
                    return dataReader.Read() ? CreateInterviewResultFromReader(dataReader) : null;
                }
            }
        }

        public InterviewResult FindResultByInterviewId(string interviewId)
        {
            Ensure.ArgumentNotNull(interviewId, "interviewId");

            // SingleOrDefault returns null when no row matches and throws
            // InvalidOperationException when more than one row has this InterviewId. The null
            // check still lets an empty string through.
            return this.FindResultsByColumn("InterviewId", DbType.String, interviewId).SingleOrDefault();
        }

        public IEnumerable<InterviewResult> FindResultsForSurvey(string surveyId)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");

            // Returns an already filled list, which is empty when the survey has no results, so
            // callers can enumerate it after the connection has closed.
            return this.FindResultsByColumn("SurveyId", DbType.String, surveyId);
        }

        /// <summary>
        /// Every row, with its blobs and signatures, is loaded into memory in a single pass before
        /// the list is returned.
        /// </summary>
        public IEnumerable<InterviewResult> AllResults()
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText =
                    @"
                       SELECT
                            DomainId,
                            SurveyId,
                            InterviewId,
                            Reason,
                            ClosedAnswerData,
                            OpenEndedAnswerData,
                            ResumeData,
                            QuotaLevels,
                            InterviewerId,
                            PartialSyncDone,
                            IsTest,
                            IsModified,
                            SamplingPointId,
                            AddressId,
                            IsIntermediate,
                            LastContactDate, 
                            SurveyETag, 
                            ParaData,
                            InterviewMetadataSignature,
                            ClosedAnswerDataSignature, 
                            OpenEndedAnswerDataSignature,
                            ParaDataSignature,
                            ResumeDataSignature,
                            AuditLog,
                            AuditLogSignature,
                            OriginalSample,
                            OriginalSampleSignature,
                            OriginalQuota,
                            OriginalQuotaSignature
                      FROM
                            InterviewResults";

                using (var dataReader = _retry.RetryReader(cmd))
                {
                    var results = new List<InterviewResult>();

                    while (dataReader.Read())
                    {
                        var result = CreateInterviewResultFromReader(dataReader);
                        results.Add(result);
                    }

                    return results;
                }
            }
        }

        /// <summary>
        /// Shared by the by-interview and by-survey lookups. The list is filled completely inside
        /// the using blocks, so the reader and connection are disposed before the caller enumerates
        /// the results.
        /// </summary>
        private IEnumerable<InterviewResult> FindResultsByColumn(string columnName, DbType columnType, object columnValue)
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                // Only the value is passed as a parameter; the column name is pasted into the SQL
                // text, because a parameter cannot name a column. Callers pass the fixed names
                // InterviewId and SurveyId.
                cmd.CommandText =
                    @"
                       SELECT
                            DomainId,
                            SurveyId,
                            InterviewId,
                            Reason,
                            ClosedAnswerData,
                            OpenEndedAnswerData,
                            ResumeData,
                            QuotaLevels,
                            InterviewerId,
                            PartialSyncDone,
                            IsTest,
                            IsModified,
                            SamplingPointId,
                            AddressId,
                            IsIntermediate,
                            LastContactDate, 
                            SurveyETag, 
                            ParaData,
                            InterviewMetadataSignature,
                            ClosedAnswerDataSignature, 
                            OpenEndedAnswerDataSignature,
                            ParaDataSignature,
                            ResumeDataSignature,
                            AuditLog,
                            AuditLogSignature,
                            OriginalSample,
                            OriginalSampleSignature,
                            OriginalQuota,
                            OriginalQuotaSignature
                      FROM
                            InterviewResults 
                      WHERE
                            " + columnName + " = @columnValue";

                cmd.AddInputParameter("columnValue", columnValue, columnType);

                using (var dataReader = _retry.RetryReader(cmd))
                {
                    var results = new List<InterviewResult>();

                    while (dataReader.Read())
                    {
                        var result = CreateInterviewResultFromReader(dataReader);
                        results.Add(result);
                    }

                    return results;
                }
            }
        }
        /// <summary>
        /// Looks for a result that can be resumed: it must belong to the survey, have ResumeData,
        /// and have IsIntermediate = 1. Only surveyId is required; the sampling point and address
        /// may be null.
        /// </summary>
        public InterviewResult FindPausedInterview(string surveyId, string samplingPointId, string addressId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                // Each id test is a null-safe equality. A plain "=" is never true when either side
                // is NULL, so the IS NULL pair lets a NULL argument match a NULL column. For
                // example, samplingPointId null and addressId "A1" match a row with
                // SamplingPointId NULL and AddressId "A1", but not a row with SamplingPointId
                // "SP1".
                cmd.CommandText =
                    @"
                        SELECT 
                            DomainId,
                            SurveyId,
                            InterviewId,
                            Reason,
                            ClosedAnswerData,
                            OpenEndedAnswerData,
                            ResumeData,
                            QuotaLevels,
                            InterviewerId,
                            PartialSyncDone,
                            IsTest,
                            IsModified,
                            SamplingPointId,
                            AddressId,
                            IsIntermediate,
                            LastContactDate, 
                            SurveyETag, 
                            ParaData,
                            InterviewMetadataSignature,
                            ClosedAnswerDataSignature, 
                            OpenEndedAnswerDataSignature,
                            ParaDataSignature,
                            ResumeDataSignature,
                            AuditLog,
                            AuditLogSignature,
                            OriginalSample,
                            OriginalSampleSignature,
                            OriginalQuota,
                            OriginalQuotaSignature
                        FROM
                            InterviewResults 
                        WHERE
                            SurveyId = @surveyId AND 
                            (SamplingPointId = @samplingPointId OR
                                (SamplingPointId IS NULL AND
                                @samplingPointId IS NULL)) AND 
                            (AddressId=@addressId OR
                                (AddressId IS NULL AND
                                @addressId IS NULL)) AND 
                            ResumeData IS NOT NULL AND
                            IsIntermediate = 1";

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);
                cmd.AddInputParameter("samplingPointId", samplingPointId, DbType.String);
                cmd.AddInputParameter("addressId", addressId, DbType.String);

                using (var dataReader = _retry.RetryReader(cmd))
                {
                    // As with the address lookup, only the first row read is returned, with no
                    // defined order, and the method returns null when there is no match.
                    return dataReader.Read() ? CreateInterviewResultFromReader(dataReader) : null;
                }
            }
        }

        /// <summary>
        /// Lists the survey, sampling point and address of every row that has ResumeData, whatever
        /// its IsIntermediate value. Unlike FindPausedInterview, which also requires IsIntermediate
        /// = 1, it does not read the full row.
        /// </summary>
        public IEnumerable<InterviewIdsViewModel> FindResumingInterviews()
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText =
                    @"
                        SELECT 
                            SurveyId,
                            SamplingPointId,
                            AddressId
                        FROM
                            InterviewResults 
                        WHERE
                            ResumeData IS NOT NULL";

                using (var dataReader = _retry.RetryReader(cmd))
                {
                    var interviewIds = new List<InterviewIdsViewModel>();

                    while (dataReader.Read())
                    {
                        // SurveyId is read with GetString while the other two ids use
                        // GetStringColumn, the same split used for these columns in
                        // CreateInterviewResultFromReader.
                        interviewIds.Add(new InterviewIdsViewModel
                        {
                            SurveyId = dataReader.GetString("SurveyId"),
                            SamplingPointId =
                                dataReader.GetStringColumn("SamplingPointId"),
                            AddressId = dataReader.GetStringColumn("AddressId")
                        });
                    }

                    return interviewIds;
                }
            }
        }

        /// <summary>
        /// Adds up the lengths of ClosedAnswerData and OpenEndedAnswerData over all rows of the
        /// survey. The query runs directly through ExecuteScalar and not through the retry helper.
        /// </summary>
        public long GetSizeOfClosedAndOpenAnswerData(string surveyId)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                // COALESCE turns a missing column into 0 before the addition. For example, a
                // closed length of 120 with open data NULL counts as 120; without it, 120 + NULL
                // would be NULL, and SUM would skip that row entirely.
                cmd.CommandText =
                    @"
                       SELECT
                            SUM(COALESCE(length(ClosedAnswerData), 0) + COALESCE(length(OpenEndedAnswerData), 0))
                      FROM
                            InterviewResults 
                      WHERE
                            SurveyId = @surveyId";

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);

                long size;
                // For a survey with no rows, SUM yields NULL, which comes back as DBNull; its
                // ToString is the empty string, TryParse fails, and the method returns 0. With
                // rows {120, 80} it returns 200.
                return long.TryParse(cmd.ExecuteScalar().ToString(), out size) ? size : 0;
            }
        }

        /// <summary>
        /// Totals only the ClosedAnswerData length of rows that are not yet partially synced. Like
        /// the method above, it skips the retry helper.
        /// </summary>
        public long GetSizeOfClosedNotSyncedAnswerData(string surveyId)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                // There is no COALESCE here, but SUM ignores NULL lengths, so rows without closed
                // data add nothing. A row whose PartialSyncDone is NULL does not satisfy "!= 1"
                // and is left out.
                cmd.CommandText =
                    @"
                       SELECT
                            SUM(length(ClosedAnswerData))
                      FROM
                            InterviewResults 
                      WHERE
                            SurveyId = @surveyId AND PartialSyncDone != 1";

                cmd.AddInputParameter("surveyId", surveyId, DbType.String);

                long size;
                // As above, an empty match set gives DBNull, which becomes 0.
                return long.TryParse(cmd.ExecuteScalar().ToString(), out size) ? size : 0;
            }
        }

        /// <summary>
        /// Maps the current reader row into a new InterviewResult by column name, so the order of
        /// columns in the SELECT lists does not matter, but every name read here must appear in
        /// each query that uses this method. Adding a column therefore means updating all four
        /// full-row SELECT statements as well as this mapping.
        /// </summary>
        private static InterviewResult CreateInterviewResultFromReader(IDataReader reader)
        {
            // InterviewId, SurveyId, Reason, PartialSyncDone, IsTest and IsModified are read with
            // the plain getters; the other columns use the Column-suffixed or nullable helpers,
            // and the blob helper for binary data. SurveyETag alone is looked up through
            // GetOrdinal and then read by position.
            return new InterviewResult
            {
                DomainId = reader.GetStringColumn("DomainId"),
                InterviewId = reader.GetString("InterviewId"),
                SurveyId = reader.GetString("SurveyId"),
                Reason = reader.GetInt32("Reason"),
                ClosedAnswerData = reader.GetStringColumn("ClosedAnswerData"),
                OpenEndedAnswerData = reader.GetStringColumn("OpenEndedAnswerData"),
                ResumeData = reader.GetBlobColumn("ResumeData"),
                QuotaLevels = reader.GetStringColumn("QuotaLevels"),
                InterviewerId = reader.GetStringColumn("InterviewerId"),
                PartialSyncDone = reader.GetBoolean("PartialSyncDone"),
                IsTest = reader.GetBoolean("IsTest"),
                IsModified = reader.GetBoolean("IsModified"),
                SamplingPointId = reader.GetStringColumn("SamplingPointId"),
                AddressId = reader.GetStringColumn("AddressId"),
                IsIntermediate = reader.GetBooleanColumn("IsIntermediate"),
                LastContactDate = reader.GetNullableDateTimeColumn("LastContactDate"),
                SurveyETag = reader.GetNullableInt64Column(reader.GetOrdinal("SurveyETag")),
                ParaData = reader.GetStringColumn("ParaData"),
                InterviewMetadataSignature = reader.GetBlobColumn("InterviewMetadataSignature"),
                ClosedAnswerDataSignature = reader.GetBlobColumn("ClosedAnswerDataSignature"),
                OpenEndedAnswerDataSignature = reader.GetBlobColumn("OpenEndedAnswerDataSignature"),
                ParaDataSignature = reader.GetBlobColumn("ParaDataSignature"),
                ResumeDataSignature = reader.GetBlobColumn("ResumeDataSignature"),
                AuditLog = reader.GetStringColumn("AuditLog"),
                AuditLogSignature = reader.GetBlobColumn("AuditLogSignature"),
                OriginalSample = reader.GetStringColumn("OriginalSample"),
                OriginalSampleSignature = reader.GetBlobColumn("OriginalSampleSignature"),
                OriginalQuota = reader.GetStringColumn("OriginalQuota"),
                OriginalQuotaSignature = reader.GetBlobColumn("OriginalQuotaSignature")
            };
        }

        #endregion
    }
}
