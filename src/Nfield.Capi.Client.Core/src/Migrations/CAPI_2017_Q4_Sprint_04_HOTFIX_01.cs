/*
 * Recomputes the stored interview counters from InterviewResults in one ExecSQL call that holds
 * two UPDATE statements. The first fills Surveys per survey, and the second fills SamplingPoints
 * per survey and sampling point. Only rows with IsModified=1 are counted. Each counter is a
 * COUNT(1) over matching rows, so a survey or sampling point with no matches gets 0 rather than
 * NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2017_Q4_Sprint_04_HOTFIX_01
    {
        public static void UpDomain(IDbConnection db)
        {
            // Both tables use the same split. Test rows (IsTest=1) are counted whatever their
            // REASON. Non-test rows count as Successful at REASON 18 and as DroppedOut at 104.
            // They count as Unsuccessful for any REASON other than 18, 104 and 29, so non-test
            // rows with REASON 29 or a NULL REASON fall into no counter. For example, three
            // modified non-test rows with REASON 18, 29 and 5 give Successful 1 and Unsuccessful
            // 1.
            db.ExecSQL(@"UPDATE Surveys SET
                            Successful = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = Surveys.SurveyId AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON=18), 
                            Unsuccessful = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = Surveys.SurveyId AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON NOT IN (18,104,29)),
                            TestInterviews = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = Surveys.SurveyId AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=1), 
                            DroppedOutInterviews = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = Surveys.SurveyId AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON=104);

                        UPDATE SamplingPoints SET 
                            SuccessfulCount = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = SamplingPoints.SurveyId AND InterviewResults.SamplingPointId = SamplingPoints.SamplingPointId
                                AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON=18),
                            UnsuccessfulCount = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = SamplingPoints.SurveyId AND InterviewResults.SamplingPointId = SamplingPoints.SamplingPointId
                                AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON NOT IN (18,104,29)), 
                            TestInterviews = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = SamplingPoints.SurveyId AND InterviewResults.SamplingPointId = SamplingPoints.SamplingPointId
                                AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=1), 
                            DroppedOutInterviews = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = SamplingPoints.SurveyId AND InterviewResults.SamplingPointId = SamplingPoints.SamplingPointId
                                AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON=104);
            ");
        }
    }
}
