/*
 * Stores and reads SurveyAuditLog entries per survey and interview, and deletes them for a whole
 * survey or for one interview. One delete overload can limit removal to final results.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISurveyAuditLogsRepository
    {
        IEnumerable<SurveyAuditLog> GetSurveyAuditLogs(string surveyId, string interviewId);

        void DeleteAllAuditLogsForSurvey(string surveyId);

        void DeleteAuditLogsForInterview(string surveyId, string interviewId, bool deleteOnlyFinalResults);
        
        void DeleteAuditLogsForInterview(string surveyId, string interviewId);

        void StoreSurveyAuditLog(SurveyAuditLog surveyAuditLog);
    }
}
