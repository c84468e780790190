// ReSharper disable ObjectCreationAsStatement
// ReSharper disable PossibleMultipleEnumeration
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Nfield.Models;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.DataAccess;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// Stores and reads interview result rows in the InterviewResults table of the current domain
    /// database. Each public method opens its own connection from
    /// DatabaseRegistry.CurrentDomainDatabase, builds a parameterised text command and disposes
    /// both before returning, so no connection or reader outlives a call. AddResult and
    /// UpdateResult write IsModified as 1 and MarkAsUnmodified writes it back to 0, so the flag
    /// marks rows written since it was last cleared. The Binding attribute registers the class
    /// under IInterviewResultsRepository.
    /// </summary>
    [Binding(typeof(IInterviewResultsRepository))]
    public class InterviewResultsRepository : RepositoryBase, IInterviewResultsRepository
    {
        /// <summary>
        /// Runs the non-query and reader commands built in this class, returning either the
        /// affected row count or an open reader that the caller must dispose.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        /// <summary>
        /// The retry wrapper is checked here, so a missing one fails at construction rather than at
        /// the first query; the logger and registry go to the base class.
        /// </summary>
        public InterviewResultsRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");
            _retry = retry;
        }

        public void DeleteResultsForSurvey(string surveyId, bool deleteOnlyFinalResults)
        {
            // A null or empty survey id makes the call a silent no-op, so the caller gets no error
            // and nothing is deleted.
            if (String.IsNullOrEmpty(surveyId))
            {
                return;
            }
            
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                // With the flag set, only final rows (IsIntermediate = 0) are removed, so the
                // survey's intermediate rows, which FindPausedInterview looks for, stay in place;
                // without it every row of the survey is deleted.
                if (deleteOnlyFinalResults)
                {
                    command.CommandText = @"
                            DELETE FROM
                                InterviewResults
                            WHERE
                                SurveyId = @surveyId AND
                                IsIntermediate = 0";
                }
                else
                {
                    command.CommandText = @"
                            DELETE FROM
                                InterviewResults
                            WHERE
                                SurveyId = @surveyId";
                }
                command.CommandType = CommandType.Text;
                
                // Both command texts use the same @surveyId name, so this one binding serves
                // whichever branch was taken.
                RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);

                // The count only feeds the debug log; deleting zero rows is not treated as a
                // failure.
                int affectedCount = _retry.RetryNonQuery(command);

                Log
                    .WithCustomProperty("SurveyId", surveyId)
                    .WithCustomProperty("Count", affectedCount)
                    .Debug("Interview results deleted");
            }}
        }

        public void MarkAsUnmodified(string surveyId)
        {
            // A null interview id makes the overload below leave out the InterviewId filter, so
            // every result of the survey is cleared.
            MarkAsUnmodified(surveyId, null);
        }

        /// <summary>
        /// Resets IsModified to 0 for one interview of a survey, or for all its interviews when
        /// interviewId is null. An empty string is not null, so it still adds the InterviewId
        /// filter, with an empty value.
        /// </summary>
        public void MarkAsUnmodified(string surveyId, string interviewId)
        {
            if (String.IsNullOrEmpty(surveyId))
            {
                return;
            }

            using( var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
              connection.Open();
              using (var command = connection.CreateCommand())
              {
                var sql=
                            @"
                            UPDATE
                                InterviewResults
                            SET
                                IsModified=0
                            WHERE
                                SurveyId=@surveyId";

                // The extra condition and its parameter are added together, so the text never
                // names @interviewId without a binding. Adding parameters before CommandText is
                // assigned does not matter, because they are matched by name when the command
                // runs.
                if (interviewId != null)
                {
                    sql += @"
                            AND InterviewId=@interviewId";
                    RepositoryUtils.AddInputParameter(command, "interviewId", interviewId, DbType.String);
                }
                
                command.CommandText = sql;
                command.CommandType = CommandType.Text;
                
                RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);

                int affectedCount = _retry.RetryNonQuery(command);

                // The log branch uses the same null test as the SQL: the survey-wide case logs the
                // row count, the single-interview case logs the interview id.
                if (interviewId == null)
                {
                    Log
                        .WithCustomProperty("SurveyId", surveyId)
                        .WithCustomProperty("Count", affectedCount)
                        .Debug("Interview results marked as unmodified");
                }
                else
                {
                    Log
                        .WithCustomProperty("SurveyId", surveyId)
                        .WithCustomProperty("InterviewId", interviewId)
                        .Debug("Interview resultmarked as unmodified");
                }
            }}
        }

        /// <summary>
        /// Writes the same survey ETag into every stored result of the survey, overwriting each
        /// row's previous value. A null or empty survey id does nothing.
        /// </summary>
        public void StoreSurveyETag(string surveyId, long? surveyETag)
        {
            if (String.IsNullOrEmpty(surveyId))
            {
                return;
            }

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    // No interview filter is used, so rows of the survey that are intermediate and
                    // final alike get the new value.
                    command.CommandText =
                        @"
                            UPDATE
                                InterviewResults
                            SET
                                SurveyETag=@surveyETag
                            WHERE
                                SurveyId=@surveyId";
                    command.CommandType = CommandType.Text;
                
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "SurveyETag", surveyETag, DbType.Int64);

                    int affectedCount = _retry.RetryNonQuery(command);

                    Log
                        .WithCustomProperty("SurveyId", surveyId)
                        .WithCustomProperty("Count", affectedCount)
                        .Debug("Interview results updated");
                }
            }
        }


        /// <summary>
        /// Inserts one new row from the result's fields. IsModified is not taken from the object
        /// but written as the literal 1, so a fresh result counts as modified until
        /// MarkAsUnmodified runs. The result must be non-null; its fields are not checked here.
        /// </summary>
        public void AddResult(InterviewResult interviewResult)
        {
            Ensure.ArgumentNotNull(interviewResult, "interviewResult");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {

                    command.CommandType = CommandType.Text;
                    command.CommandText =
                        @"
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
                            ResumeDataSignature)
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
                            @resumeDataSignature)";

                    // Each binding name must match an @ name in the VALUES list. The DbType
                    // follows the column kind: Binary for ResumeData and the five signature blobs,
                    // Int64 for the ETag, DateTime for the last contact date.
                    RepositoryUtils.AddInputParameter(command, "domainId", interviewResult.DomainId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "surveyId", interviewResult.SurveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "interviewId", interviewResult.InterviewId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "reason", interviewResult.Reason, DbType.Int32);
                    RepositoryUtils.AddInputParameter(command, "closedAnswerData", interviewResult.ClosedAnswerData, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "openEndedAnswerData", interviewResult.OpenEndedAnswerData, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "resumeData", interviewResult.ResumeData, DbType.Binary);
                    RepositoryUtils.AddInputParameter(command, "quotaLevels", interviewResult.QuotaLevels, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "interviewerId", interviewResult.InterviewerId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "partialSyncDone", interviewResult.PartialSyncDone, DbType.Boolean);
                    RepositoryUtils.AddInputParameter(command, "isTest", interviewResult.IsTest, DbType.Boolean);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", interviewResult.SamplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "addressId", interviewResult.AddressId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "isIntermediate", interviewResult.IsIntermediate, DbType.Boolean);
                    RepositoryUtils.AddInputParameter(command, "lastContactDate", interviewResult.LastContactDate, DbType.DateTime);
                    RepositoryUtils.AddInputParameter(command, "surveyETag", interviewResult.SurveyETag, DbType.Int64);
                    RepositoryUtils.AddInputParameter(command, "paraData", interviewResult.ParaData, DbType.String);

                    // The five signature blobs are bound as Binary, the same way as ResumeData.
                    RepositoryUtils.AddInputParameter(command, "interviewMetadataSignature", interviewResult.InterviewMetadataSignature, DbType.Binary);
                    RepositoryUtils.AddInputParameter(command, "closedAnswerDataSignature", interviewResult.ClosedAnswerDataSignature, DbType.Binary);
                    RepositoryUtils.AddInputParameter(command, "openEndedAnswerDataSignature", interviewResult.OpenEndedAnswerDataSignature, DbType.Binary);
                    RepositoryUtils.AddInputParameter(command, "paraDataSignature", interviewResult.ParaDataSignature, DbType.Binary);
                    RepositoryUtils.AddInputParameter(command, "resumeDataSignature", interviewResult.ResumeDataSignature, DbType.Binary);

                    // The inserted row count only goes to the debug log.
                    int affectedCount = _retry.RetryNonQuery(command);

                    Log
                        .WithCustomProperty("SurveyId", interviewResult.SurveyId)
                        .WithCustomProperty("InterviewId", interviewResult.InterviewId)
                        .WithCustomProperty("Count", affectedCount)
                        .Debug("Interview results inserted");
                }
            }
        }

        /// <summary>
        /// Fills in the domain only on rows whose DomainId is still NULL. Rows that already have a
        /// domain keep it, so a second call with a different id changes nothing on rows the first
        /// call set. The affected count is discarded and nothing is logged.
        /// </summary>
        public void UpdateDomainIdForAllResults(string domainId)
        {
            Ensure.ArgumentNotNull(domainId, "domainId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText =
                        @"
                        UPDATE
                            InterviewResults
                        SET
                            DomainId=@domainId
                        WHERE
                            DomainId IS NULL";

                    RepositoryUtils.AddInputParameter(command, "domainId", domainId, DbType.String);

                    _retry.RetryNonQuery(command);
                }
            }
        }


        /// <summary>
        /// Updates a single result on its own connection without an explicit transaction. The
        /// shared helper builds the SQL, binds the values and checks the row count.
        /// </summary>
        public void UpdateResult(InterviewResult interviewResult)
        {
            Ensure.ArgumentNotNull(interviewResult, "interviewResult");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                UpdateInterviewResultCommand(connection, interviewResult);
            }
        }
        
        
        /// <summary>
        /// Updates a batch on one connection while a single transaction is open. Commit runs only
        /// after every item has been updated; an exception from any item skips Commit, and the
        /// transaction is disposed uncommitted. The sequence is enumerated exactly once. A null
        /// element is not checked and fails when the helper reads its fields.
        /// </summary>
        public void UpdateResults(IEnumerable<InterviewResult> interviewResults)
        {
            Ensure.ArgumentNotNull(interviewResults, "interviewResults");
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var interviewResult in interviewResults)
                    {
                        UpdateInterviewResultCommand(connection, interviewResult);
                    }
                    // Reached only when no update in the loop has thrown. An update that matched
                    // no rows only logs an error, so it does not stop the commit.
                    transaction.Commit();
                }
            }
        }
        
        /// <summary>
        /// Shared by UpdateResult and UpdateResults. It works on the caller's already opened
        /// connection and never opens, closes or commits anything itself. The row is found by
        /// InterviewId alone. Every other column, including SurveyId and DomainId, is overwritten
        /// from the object, and IsModified is set to 1.
        /// </summary>
        private void UpdateInterviewResultCommand(IDbConnection connection, InterviewResult interviewResult)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                
                command.CommandText =
                    @"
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
                        ResumeDataSignature=@resumeDataSignature 
                    WHERE
                        InterviewId=@interviewId";
                // These bindings match AddResult's list one for one, so a column added to the
                // table needs changes in both statements and in CreateInterviewResultFromReader.
                RepositoryUtils.AddInputParameter(command, "domainId", interviewResult.DomainId, DbType.String);
                RepositoryUtils.AddInputParameter(command, "interviewId", interviewResult.InterviewId, DbType.String);
                RepositoryUtils.AddInputParameter(command, "surveyId", interviewResult.SurveyId, DbType.String);
                RepositoryUtils.AddInputParameter(command, "reason", interviewResult.Reason, DbType.Int32);
                RepositoryUtils.AddInputParameter(command, "closedAnswerData", interviewResult.ClosedAnswerData, DbType.String);
                RepositoryUtils.AddInputParameter(command, "openEndedAnswerData", interviewResult.OpenEndedAnswerData, DbType.String);
                RepositoryUtils.AddInputParameter(command, "resumeData", interviewResult.ResumeData, DbType.Binary);
                RepositoryUtils.AddInputParameter(command, "quotaLevels", interviewResult.QuotaLevels, DbType.String);
                RepositoryUtils.AddInputParameter(command, "interviewerId", interviewResult.InterviewerId, DbType.String);
                RepositoryUtils.AddInputParameter(command, "partialSyncDone", interviewResult.PartialSyncDone, DbType.Boolean);
                RepositoryUtils.AddInputParameter(command, "isTest", interviewResult.IsTest, DbType.Boolean);
                RepositoryUtils.AddInputParameter(command, "samplingPointId", interviewResult.SamplingPointId, DbType.String);
                RepositoryUtils.AddInputParameter(command, "addressId", interviewResult.AddressId, DbType.String);
                RepositoryUtils.AddInputParameter(command, "isIntermediate", interviewResult.IsIntermediate, DbType.Boolean);
                RepositoryUtils.AddInputParameter(command, "lastContactDate", interviewResult.LastContactDate, DbType.DateTime);
                RepositoryUtils.AddInputParameter(command, "surveyETag", interviewResult.SurveyETag, DbType.Int64);
                RepositoryUtils.AddInputParameter(command, "paraData", interviewResult.ParaData, DbType.String);

                RepositoryUtils.AddInputParameter(command, "interviewMetadataSignature", interviewResult.InterviewMetadataSignature, DbType.Binary);
                RepositoryUtils.AddInputParameter(command, "closedAnswerDataSignature", interviewResult.ClosedAnswerDataSignature, DbType.Binary);
                RepositoryUtils.AddInputParameter(command, "openEndedAnswerDataSignature", interviewResult.OpenEndedAnswerDataSignature, DbType.Binary);
                RepositoryUtils.AddInputParameter(command, "paraDataSignature", interviewResult.ParaDataSignature, DbType.Binary);
                RepositoryUtils.AddInputParameter(command, "resumeDataSignature", interviewResult.ResumeDataSignature, DbType.Binary);
                
                
                // The update goes through the retry wrapper, and the count it returns drives the
                // check below.
                int affectedCount = _retry.RetryNonQuery(command);
                
                Log
                    .WithCustomProperty("SurveyId", interviewResult.SurveyId)
                    .WithCustomProperty("InterviewId", interviewResult.InterviewId)
                    .WithCustomProperty("Count", affectedCount)
                    .Debug("Interview results updated");

                // InterviewId is expected to match exactly one row. Zero matches (the result was
                // never added, or was deleted) and duplicate matches are only logged as errors and
                // not thrown, so the caller carries on without knowing.
                if (affectedCount != 1)
                {
                    Log
                        .WithCustomProperty("SurveyId", interviewResult.SurveyId)
                        .WithCustomProperty("InterviewId", interviewResult.InterviewId)
                        .WithCustomProperty("Count", affectedCount)
                        .Error("Unexpected number of result updates");
                }
            }
        }

        /// <summary>
        /// Deletes every row with the result's interview id, whether intermediate or final.
        /// </summary>
        public void DeleteResult(InterviewResult interviewResult)
        {
            DeleteResult(interviewResult, false);
        }

        /// <summary>
        /// Rows are found by InterviewId only; the result's other fields, including SurveyId, are
        /// used only in the log.
        /// </summary>
        public void DeleteResult(InterviewResult interviewResult, bool deleteOnlyFinalResults)
        {
            Ensure.ArgumentNotNull(interviewResult, "interviewResult");
            
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText =
                        @"
                        DELETE FROM
                            InterviewResults
                        WHERE
                            InterviewId = @interviewId";

                    // With the flag set, an intermediate row of this interview is kept and the
                    // delete reports zero rows.
                    if (deleteOnlyFinalResults)
                    {
                        // The leading space keeps the added condition separate from the
                        // @interviewId already at the end of the text.
                        command.CommandText += " AND IsIntermediate = 0";
                    }
                    
                    RepositoryUtils.AddInputParameter(command, "interviewId", interviewResult.InterviewId, DbType.String);

                    int affectedCount = _retry.RetryNonQuery(command);

                    Log
                        .WithCustomProperty("SurveyId", interviewResult.SurveyId)
                        .WithCustomProperty("InterviewId", interviewResult.InterviewId)
                        .WithCustomProperty("Count", affectedCount)
                        .Debug("Interview results deleted");
                }
            }
        }

        /// <summary>
        /// All three ids must be non-null and non-empty. Rows are matched by plain equality, so a
        /// result stored with a null sampling point or address is never found here;
        /// FindPausedInterview handles the null cases. Several matches return the first row the
        /// reader yields, in no defined order, and no match returns null.
        /// </summary>
        public InterviewResult FindResultByAddressId(string addressId, string samplingPointId, string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(addressId, "addressId");
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    // This column list must include every name that
                    // CreateInterviewResultFromReader reads, because the mapper looks columns up
                    // by name.
                    command.CommandText = @"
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
                            ResumeDataSignature
                        FROM
                            InterviewResults 
                        WHERE
                            SurveyId = @surveyId AND 
                            SamplingPointId = @samplingPointId AND
                            AddressId=@addressId";

                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "addressId", addressId, DbType.String);
                    
                    using (var reader = _retry.RetryReader(command))
                    {
                        // The row is mapped while the reader is still open, before the using
                        // blocks dispose the reader, command and connection.
                        return reader.Read() ? CreateInterviewResultFromReader(reader) : null;
                    }
                }
            }
        }

        /// <summary>
        /// SingleOrDefault returns null when nothing matches and throws InvalidOperationException
        /// when two rows share the interview id, so a duplicate id surfaces here instead of one row
        /// being picked silently.
        /// </summary>
        public InterviewResult FindResultByInterviewId(string interviewId)
        {
            Ensure.ArgumentNotNull(interviewId, "interviewId");
            // The interview id is bound as a parameter; only the column name goes into the SQL
            // text.
            return FindResultsByColumn("InterviewId", DbType.String, interviewId).SingleOrDefault();
        }

        /// <summary>
        /// Returns a list that is already filled, not a lazy query, so it can be enumerated more
        /// than once and after the connection is closed. An unknown survey gives an empty list.
        /// </summary>
        public IEnumerable<InterviewResult> FindResultsForSurvey(string surveyId)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");
            return FindResultsByColumn("SurveyId", DbType.String, surveyId);
        }

        /// <summary>
        /// Loads every row of the table into memory in one pass, with no filter and no ORDER BY, so
        /// row order is whatever the database returns.
        /// </summary>
        public IEnumerable<InterviewResult> AllResults()
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = @"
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
                            ResumeDataSignature
                      FROM
                            InterviewResults";
                    
                    using (IDataReader reader = _retry.RetryReader(command))
                    {
                        // The list is filled completely inside the using blocks, because the
                        // reader is unusable once the connection is disposed.
                        var results = new List<InterviewResult>();

                        while (reader.Read())
                        {
                            InterviewResult result = CreateInterviewResultFromReader(reader);
                            results.Add(result);
                        }
                        return results;
                    }
                }
            }
        }

        /// <summary>
        /// The column name is pasted into the SQL text, and only the value is passed as a
        /// parameter, so columnName must be an actual column of InterviewResults. The callers here
        /// pass the literals InterviewId and SurveyId. The SuppressMessage attribute silences the
        /// analysis warning about building SQL from a string.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private IEnumerable<InterviewResult> FindResultsByColumn(string columnName, DbType columnType, object columnValue)
        {
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = @"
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
                            ResumeDataSignature
                      FROM
                            InterviewResults 
                      WHERE
                            " + columnName + " = @columnValue";

                    // The value keeps the DbType chosen by the caller, String for both current
                    // callers.
                    RepositoryUtils.AddInputParameter(command, "columnValue", columnValue, columnType);
                    
                    using (IDataReader reader = _retry.RetryReader(command))
                    {
                        // The rows are copied into a list before the reader, command and
                        // connection are disposed. Yielding them lazily instead would read from a
                        // closed reader once the caller starts enumerating.
                        var results = new List<InterviewResult>();

                        while (reader.Read())
                        {
                            InterviewResult result = CreateInterviewResultFromReader(reader);
                            results.Add(result);
                        }
                        return results;
                    }
                }
            }
        }

        /// <summary>
        /// Finds a stored paused interview: a row of the survey that still has ResumeData and has
        /// IsIntermediate = 1. surveyId is required; samplingPointId and addressId may be null.
        /// </summary>
        public InterviewResult FindPausedInterview(string surveyId, string samplingPointId, string addressId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    // Traced cases: with sampling point S1 and a null address, rows match when
                    // SamplingPointId is S1 or NULL and AddressId is NULL. With S1 and address A7,
                    // only rows with exactly S1 and A7 match. With a null sampling point but
                    // address A7, the sampling-point condition compares to NULL and no row
                    // matches.
                    command.CommandText = @"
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
                            ResumeDataSignature
                        FROM
                            InterviewResults 
                        WHERE
                            SurveyId = @surveyId AND 
                            (SamplingPointId = @samplingPointId OR
                                (SamplingPointId IS NULL AND
                                @addressId IS NULL)) AND 
                            (AddressId=@addressId OR
                                (AddressId IS NULL AND
                                @addressId IS NULL)) AND 
                            ResumeData IS NOT NULL AND
                            IsIntermediate = 1";
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "samplingPointId", samplingPointId, DbType.String);
                    RepositoryUtils.AddInputParameter(command, "addressId", addressId, DbType.String);
                    using (var reader = _retry.RetryReader(command))
                    {
                        // Several paused rows for the same place give the first one the reader
                        // returns; no match returns null.
                        return reader.Read() ? CreateInterviewResultFromReader(reader) : null;
                    }
                }
            }
        }

        
        /// <summary>
        /// Returns the combined text length of closed and open answer data for the survey, summed
        /// in the database. Example: two rows with closed lengths 10 and 20 and open lengths 5 and
        /// 0 give 30 + 5 = 35.
        /// </summary>
        public long GetSizeOfClosedAndOpenAnswerData(string surveyId)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = @"
                       SELECT
                            SUM(length(ClosedAnswerData)) + SUM(length(OpenEndedAnswerData))
                      FROM
                            InterviewResults 
                      WHERE
                            SurveyId = @surveyId";
                    
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    
                    long size;
                    // The scalar is turned into text and parsed. SUM over no rows is NULL, and
                    // NULL plus anything is NULL, so an unknown survey, or one where either column
                    // is NULL in every row, comes back as DBNull. Its text is empty, TryParse
                    // fails and 0 is returned.
                    return (Int64.TryParse(command.ExecuteScalar().ToString(), out size)) ? size : 0L;
                }
            }
        }
        /// <summary>
        /// Sums only closed answer data of rows whose PartialSyncDone is not 1, with the same
        /// parse-to-zero handling as above. A row with a NULL PartialSyncDone makes the != test
        /// NULL rather than true, so it is left out too.
        /// </summary>
        public long GetSizeOfClosedNotSyncedAnswerData(string surveyId)
        {
            Ensure.ArgumentNotNull(surveyId, "surveyId");
            using (var connection = DatabaseRegistry.CurrentDomainDatabase.CreateConnection())
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = @"
                       SELECT
                            SUM(length(ClosedAnswerData))
                      FROM
                            InterviewResults 
                      WHERE
                            SurveyId = @surveyId AND PartialSyncDone != 1";
                    
                    RepositoryUtils.AddInputParameter(command, "surveyId", surveyId, DbType.String);
                    
                    long size;
                    // An empty DBNull text from a survey with no qualifying rows fails TryParse
                    // and gives 0.
                    return (Int64.TryParse(command.ExecuteScalar().ToString(), out size)) ? size : 0L;
                }
            }
        }

        /// <summary>
        /// Builds one InterviewResult from the reader's current row by column name. The reader must
        /// already be positioned by Read, and the row must come from a SELECT that lists all these
        /// columns. Columns that may be NULL go through the ...Column helpers, IsIntermediate with
        /// an explicit default of false. SurveyETag is looked up by ordinal first.
        /// </summary>
        private static InterviewResult CreateInterviewResultFromReader(IDataReader reader)
        {
            // NOTE: The type of InterviewResult.Reason is int but this can cause 
            // the result not being able to be sent to the server it we don't
            // read the value as the specific type the persistence expects
            var interviewResult = new InterviewResult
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
                IsIntermediate = reader.GetBooleanColumn("IsIntermediate", false),
                LastContactDate = reader.GetNullableDateTimeColumn("LastContactDate"),
                SurveyETag = reader.GetNullableInt64Column(reader.GetOrdinal("SurveyETag")),
                ParaData = reader.GetStringColumn("ParaData"),
                InterviewMetadataSignature = reader.GetBlobColumn("InterviewMetadataSignature"),
                ClosedAnswerDataSignature = reader.GetBlobColumn("ClosedAnswerDataSignature"),
                OpenEndedAnswerDataSignature = reader.GetBlobColumn("OpenEndedAnswerDataSignature"),
                ParaDataSignature = reader.GetBlobColumn("ParaDataSignature"),
                ResumeDataSignature = reader.GetBlobColumn("ResumeDataSignature")
                
            };

            return interviewResult;
        }
    }
}
