/*
 * Recomputes the four interview counters on Surveys and on SamplingPoints from the rows in
 * InterviewResults, overwriting the values they held. Only rows with IsModified=1 are counted. A
 * survey is matched on SurveyId alone, while a sampling point is matched on both SurveyId and
 * SamplingPointId. Results with a NULL SamplingPointId therefore count toward their survey but
 * toward no sampling point.
 */
using Nfield.Capi.Client.Core.DataAccess;
using System.Data;

namespace Nfield.Capi.Client.Core.Migrations
{
    /// <summary>
    /// Migration to correct the count of Successful, Unsuccessful, TestInterviews and DroppedOutInterviews fields of Surveys.
    /// It also updates the similar count fields for SamplingPoints.
    /// </summary>
    static class CAPI_2017_Q4_Sprint_04_HOTFIX_01
    {
        public static void UpDomain(IDbConnection db)
        {
            // Non-test rows are split by Reason: 18 counts as Successful, 104 as
            // DroppedOutInterviews, and any other reason except 29 as Unsuccessful. Test rows
            // count once in TestInterviews whatever their Reason. For example, modified non-test
            // rows with reasons 18, 18, 104, 29 and 7 plus one test row give Successful 2,
            // Unsuccessful 1, TestInterviews 1 and DroppedOutInterviews 1, and the row with 29
            // lands in no counter. A NULL Reason makes NOT IN yield NULL, so that row is not
            // Unsuccessful either. A survey with no matching rows gets 0, because COUNT over no
            // rows is 0.
            db.ExecSQL(@"UPDATE Surveys SET
                            Successful = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = Surveys.SurveyId AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON=18), 
                            Unsuccessful = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = Surveys.SurveyId AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON NOT IN (18,104,29)),
                            TestInterviews = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = Surveys.SurveyId AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=1), 
                            DroppedOutInterviews = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SurveyId = Surveys.SurveyId AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON=104);

                        UPDATE SamplingPoints SET 
                            SuccessfulCount = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SamplingPointId IS NOT NULL AND InterviewResults.SurveyId = SamplingPoints.SurveyId AND InterviewResults.SamplingPointId = SamplingPoints.SamplingPointId
                                AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON=18),
                            UnsuccessfulCount = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SamplingPointId IS NOT NULL AND InterviewResults.SurveyId = SamplingPoints.SurveyId AND InterviewResults.SamplingPointId = SamplingPoints.SamplingPointId
                                AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON NOT IN (18,104,29)), 
                            TestInterviews = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SamplingPointId IS NOT NULL AND InterviewResults.SurveyId = SamplingPoints.SurveyId AND InterviewResults.SamplingPointId = SamplingPoints.SamplingPointId
                                AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=1), 
                            DroppedOutInterviews = (SELECT COUNT(1) FROM InterviewResults WHERE InterviewResults.SamplingPointId IS NOT NULL AND InterviewResults.SurveyId = SamplingPoints.SurveyId AND InterviewResults.SamplingPointId = SamplingPoints.SamplingPointId
                                AND InterviewResults.IsModified=1 AND InterviewResults.IsTest=0 AND InterviewResults.REASON=104);
            ");
        }
    }
}
