/*
 * Reads, writes and deletes audit rows for interviews in the SurveyAuditLogs table of the current
 * domain database, opening a new connection for each call. Reads, inserts and deletes run through
 * the injected retry helper, while the row count used for ordering runs its scalar query directly
 * on the command. Before inserting, StoreSurveyAuditLog counts the rows already held for the same
 * survey and interview and gives the new entry the next SequentialOrder. It also fills a missing
 * timestamp with the current UTC time. Deletion can target a whole survey, one interview, or one
 * interview only once a final result exists for it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using Serilog.Context;

namespace Nfield.Capi.Client.Core.Repositories
{
    [ExcludeFromCodeCoverage]
    [Binding(typeof(ISurveyAuditLogsRepository))]
    public class SurveyAuditLogsRepository : RepositoryBase, ISurveyAuditLogsRepository
    {
        /// <summary>
        /// Runs the reader and non-query commands of every method except the row count, which calls
        /// ExecuteScalar directly.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public SurveyAuditLogsRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry)
            : base(logger, databaseRegistry)
        {
            // A null retry helper fails here at construction rather than at the first database
            // call; the logger and registry are checked and held by the base class.
            Ensure.ArgumentNotNull(retry, "retry");
            _retry = retry;
        }

        /// <summary>
        /// Builds the whole list while the connection is open and returns it after the reader and
        /// connection are disposed. No match gives an empty list, and empty or null ids throw
        /// before any query.
        /// </summary>
        public IEnumerable<SurveyAuditLog> GetSurveyAuditLogs(string surveyId, string interviewId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNullOrEmptyString(interviewId, "interviewId");

            // A List is used so the result stays valid after the using blocks close the
            // connection.
            var auditLogs = new List<SurveyAuditLog>();

            using (IDbConnection dbConnection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand cmd = dbConnection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("interviewId", interviewId, DbType.String, ParameterDirection.Input, cmd));
                    
                    // There is no ORDER BY, so rows come back in whatever order the database
                    // gives. The recorded sequence is carried in SequentialOrder.
                    cmd.CommandText = @"
                        SELECT
                            QuestionId,
                            SequentialOrder,
                            ElapsedTime,
                            NavigationAction,
                            QuestionType,
                            ActionDateTime,
                            QuestionVariable
                        FROM
                            SurveyAuditLogs
                        WHERE
                            SurveyId = @surveyId AND
                            InterviewId = @interviewId";

                    using (var reader = _retry.RetryReader(cmd))
                    {
                        while (reader.Read())
                        {
                            // SurveyId and InterviewId come from the arguments, not from the row.
                            // Columns 0 to 3 use typed getters, while columns 4 to 6 go through
                            // the GetStringColumn extension.
                            var interviewerAuditLog = new SurveyAuditLog(surveyId, interviewId)
                                {                                    
                                    QuestionId = reader.GetString(0),
                                    SequentialOrder = reader.GetInt32(1),
                                    ElapsedTime = reader.GetDouble(2),
                                    NavigationAction = reader.GetString(3),
                                    QuestionType = reader.GetStringColumn(4),
                                    ActionDateTime = reader.GetStringColumn(5),
                                    QuestionVariable = reader.GetStringColumn(6)
                                };
                            auditLogs.Add(interviewerAuditLog);
                        }
                    }
                }
            }
            return auditLogs;
        }

        /// <summary>
        /// Counts the stored rows for one survey and interview; StoreSurveyAuditLog uses this count
        /// to derive the next SequentialOrder.
        /// </summary>
        internal int GetInterviewAuditLogsCount(string surveyId, string interviewId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNullOrEmptyString(interviewId, "interviewId");            
            using (IDbConnection dbConnection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand cmd = dbConnection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("interviewId", interviewId, DbType.String, ParameterDirection.Input, cmd));

                    cmd.CommandText = @"
                        SELECT
                            COUNT(*)
                        FROM
                            SurveyAuditLogs
                        WHERE
                            SurveyId = @surveyId AND
                            InterviewId = @interviewId";

                    // The scalar is turned into text and parsed, so the result does not depend on
                    // which numeric type the provider returns for COUNT(*).
                    var retVal = cmd.ExecuteScalar().ToString();

                    int logsCount;
                    // For example, a scalar of 3 becomes "3" and then 3. Text that does not parse
                    // as an Int32 gives 0.
                    return Int32.TryParse(retVal, out logsCount) ? logsCount : 0;
                }
            }            
        }        

        public void StoreSurveyAuditLog(SurveyAuditLog surveyAuditLog)
        {

            Ensure.ArgumentNotNull(surveyAuditLog, "surveyAuditLog");
           
            // This changes the caller's object. With two rows already stored for this survey and
            // interview, the count is 2 and the new entry gets SequentialOrder 3. The first entry
            // gets 1.
            var sequentialOrder = GetInterviewAuditLogsCount(surveyAuditLog.SurveyId, surveyAuditLog.InterviewId);
            surveyAuditLog.SequentialOrder = sequentialOrder + 1; //set order sequental

            // A timestamp set by the caller is kept. Only a null or empty value is replaced, using
            // the round-trip "o" format of a UTC time, which ends in Z, with the invariant culture
            // so the text does not vary by locale.
            if (String.IsNullOrEmpty(surveyAuditLog.ActionDateTime))
            {
                surveyAuditLog.ActionDateTime = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            }
            

            using (IDbConnection dbConnection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection ()) {

                using (IDbCommand cmd = dbConnection.CreateCommand ()) {

                    cmd.CommandType = CommandType.Text;

                    // In SQLite, INSERT OR IGNORE skips a row that would break a uniqueness
                    // constraint instead of raising an error. In that case the command reports 0
                    // affected rows.
                    cmd.CommandText = @"
                        INSERT OR IGNORE INTO
                            SurveyAuditLogs
                        (
                            SurveyId,
                            InterviewId,
                            QuestionId,
                            SequentialOrder,
                            ElapsedTime,
                            NavigationAction,
                            QuestionType,
                            ActionDateTime,
                            QuestionVariable)
                        VALUES (
                            @surveyId,
                            @interviewId,
                            @questionId,
                            @sequentialOrder,
                            @elapsedTime,
                            @navigationAction,
                            @questionType,
                            @actionDateTime,
                            @questionVariable
                        )";

		            cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyAuditLog.SurveyId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add (RepositoryUtils.CreateParameter ("interviewId", surveyAuditLog.InterviewId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add (RepositoryUtils.CreateParameter ("questionId", surveyAuditLog.QuestionId, DbType.String, ParameterDirection.Input, cmd));                    
                    cmd.Parameters.Add (RepositoryUtils.CreateParameter ("sequentialOrder", surveyAuditLog.SequentialOrder, DbType.Int32, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add (RepositoryUtils.CreateParameter ("elapsedTime", surveyAuditLog.ElapsedTime, DbType.Double, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add (RepositoryUtils.CreateParameter ("navigationAction", surveyAuditLog.NavigationAction, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add (RepositoryUtils.CreateParameter ("questionType", surveyAuditLog.QuestionType, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add (RepositoryUtils.CreateParameter ("actionDateTime", surveyAuditLog.ActionDateTime, DbType.String, ParameterDirection.Input, cmd));
                    // Unlike the other parameters, questionVariable is bound through the
                    // AddInputParameter helper rather than CreateParameter.
                    RepositoryUtils.AddInputParameter(cmd, "questionVariable", surveyAuditLog.QuestionVariable, DbType.String); 

                    // num is the number of affected rows: 1 when the entry was written, 0 when the
                    // insert was ignored. It is logged only at debug level and is not returned.
                    int num = _retry.RetryNonQuery (cmd);
                    Log.WithCustomProperty("SurveyId", surveyAuditLog.SurveyId)
                        .WithCustomProperty("InterviewId", surveyAuditLog.InterviewId)
                        .WithCustomProperty("count", num)
                        .Debug("Survey audit logs inserted");
                }
            }
        }
        
        /// <summary>
        /// A null or empty survey id returns without touching the database. The interview delete
        /// methods throw on the same input instead.
        /// </summary>
        public void DeleteAllAuditLogsForSurvey(string surveyId)
        {
            if (String.IsNullOrEmpty(surveyId))
            {
                return;
            }

            using (IDbConnection dbConnection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection ()) {

                using (IDbCommand cmd = dbConnection.CreateCommand ()) {

                    cmd.CommandType = CommandType.Text;

                    // All audit rows of the survey are removed, across every interview.
                    cmd.CommandText = @"
                        DELETE FROM
                            SurveyAuditLogs
                        WHERE
                            SurveyId = @surveyId";

                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, cmd));

                    int num = _retry.RetryNonQuery (cmd);
                    Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("count", num).Debug("Survey audit log deleted");
                }
            }

        }


        /// <summary>
        /// Passes false, so the interview's rows are deleted whether or not a final result exists.
        /// </summary>
        public void DeleteAuditLogsForInterview(string surveyId, string interviewId)
        {
            DeleteAuditLogsForInterview(surveyId, interviewId, false);
        }

        /// <summary>
        /// When deleteOnlyFinalResults is true, the audit rows are removed only if InterviewResults
        /// holds a non-intermediate result for this survey and interview; otherwise nothing is
        /// deleted. When false, rows are matched on SurveyId and InterviewId.
        /// </summary>
        public void DeleteAuditLogsForInterview(string surveyId, string interviewId, bool deleteOnlyFinalResults)
        {
            // Both ids are checked before the connection opens, so bad input throws without any
            // database work.
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            Ensure.ArgumentNotNullOrEmptyString(interviewId, "interviewId");

            using (IDbConnection dbConnection = DatabaseRegistry.CurrentDomainDatabase.CreateAndOpenConnection())
            {
                using (IDbCommand cmd = dbConnection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;

                    // The text deliberately ends after "InterviewId ", and each branch below
                    // appends either an IN subquery or an equality test to complete the condition.
                    cmd.CommandText = @"
                        DELETE FROM
                            SurveyAuditLogs                        
                        WHERE SurveyId = @surveyId AND InterviewId ";

                    if (deleteOnlyFinalResults)
                    {
                        // The subquery returns this interview id only when InterviewResults holds
                        // a row with IsIntermediate = 0. Otherwise the IN list is empty and no
                        // audit row matches.
                        cmd.CommandText += @"
                            IN (
                                SELECT InterviewId
                                FROM InterviewResults
                                WHERE InterviewId = @interviewId
                                    AND SurveyId = @surveyId
                                    AND IsIntermediate = 0
                            )";
                    } 
                    else
                    {
                        // Matching on the two ids alone deletes every audit row of this interview.
                        cmd.CommandText += "= @interviewId";
                    }

                    // @surveyId and @interviewId appear in both forms of the statement and are always bound.
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("surveyId", surveyId, DbType.String, ParameterDirection.Input, cmd));
                    cmd.Parameters.Add(RepositoryUtils.CreateParameter("interviewId", interviewId, DbType.String, ParameterDirection.Input, cmd));

                    // The logged count is 0 when the final-result condition filtered everything
                    // out.
                    int num = _retry.RetryNonQuery(cmd);
                    Log.WithCustomProperty("surveyId", surveyId).WithCustomProperty("interviewId", interviewId).WithCustomProperty("count", num).Debug("Interview audit log deleted");
                }
            }

        }
    }
}
