/*
 * Persists InterviewResult records and looks them up by address, interview id or survey. Besides
 * adding, updating and deleting, it tracks sync state: marking results unmodified, storing a
 * survey ETag, recording a partial sync and reassigning the domain id. Deletes can be limited to
 * final results, and the two size queries return totals as long.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Models;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IInterviewResultsRepository
    {
        InterviewResult FindResultByAddressId(string addressId, string samplingPointId, string surveyId);

        InterviewResult FindResultByInterviewId(string interviewId);

        IEnumerable<InterviewResult> FindResultsForSurvey(string surveyId);

        IEnumerable<InterviewResult> AllResults();

        void MarkAsUnmodified(string surveyId);
        /// <summary>
        /// This overload narrows the change to one interview within the survey.
        /// </summary>
        void MarkAsUnmodified(string surveyId, string interviewId);
        /// <summary>
        /// The ETag is a nullable long, so callers may store null.
        /// </summary>
        void StoreSurveyETag(string surveyId, string interviewId, long? surveyETag);

        void AddResult(InterviewResult interviewResult);

        void UpdateResult(InterviewResult interviewResult);

        void UpdateResults(IEnumerable<InterviewResult> interviewResults);

        void UpdateDomainIdForAllResults(string domainId);

        void UpdatePartialSyncDone(InterviewResult interviewResult);

        void DeleteResult(InterviewResult interviewResult);

        void DeleteResult(InterviewResult interviewResult, bool deleteOnlyFinalResults);

        void DeleteResultsForSurvey(string surveyId, bool deleteOnlyFinalResults);

        /// <summary>
        /// The arguments run survey, sampling point, address here, the reverse of
        /// FindResultByAddressId. All are strings, so a swapped order still compiles.
        /// </summary>
        InterviewResult FindPausedInterview(string surveyId, string samplingPointId, string addressId);

        IEnumerable<InterviewIdsViewModel> FindResumingInterviews();

        long GetSizeOfClosedAndOpenAnswerData(string surveyId);

        long GetSizeOfClosedNotSyncedAnswerData(string surveyId);
    }
}
