/*
 * Contract for persisting InterviewResult records and querying them by address, interview id or
 * survey. It also covers bulk updates, modification marking, survey ETags, deletion and
 * answer-data size totals.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Models;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IInterviewResultsRepository
    {
        InterviewResult FindResultByAddressId(string addressId, string samplingPointId, string surveyId);
        
        InterviewResult FindResultByInterviewId(string interviewId);

        IEnumerable<InterviewResult> FindResultsForSurvey(string surveyId);

        IEnumerable<InterviewResult> AllResults();

        /// <summary>
        /// One overload marks a whole survey as unmodified; the other marks a single interview
        /// within it.
        /// </summary>
        void MarkAsUnmodified(string surveyId);

        void MarkAsUnmodified(string surveyId, string interviewId);

        /// <summary>
        /// surveyETag is a nullable long, so null is an accepted value.
        /// </summary>
        void StoreSurveyETag(string surveyId, long? surveyETag);

        void AddResult(InterviewResult interviewResult);

        void UpdateResult(InterviewResult interviewResult);

        void UpdateResults(IEnumerable<InterviewResult> interviewResults);
        
        void UpdateDomainIdForAllResults(string domainId);

        void DeleteResult(InterviewResult interviewResult);

        /// <summary>
        /// Only these two overloads take deleteOnlyFinalResults; the one-argument DeleteResult has
        /// no such flag.
        /// </summary>
        void DeleteResult(InterviewResult interviewResult, bool deleteOnlyFinalResults);

        void DeleteResultsForSurvey(string surveyId, bool deleteOnlyFinalResults);

        InterviewResult FindPausedInterview(string surveyId, string samplingPointId, string addressId);

        /// <summary>
        /// Both size queries return a long total for a single survey.
        /// </summary>
        long GetSizeOfClosedAndOpenAnswerData(string surveyId);

        long GetSizeOfClosedNotSyncedAnswerData(string surveyId);
    }
}
