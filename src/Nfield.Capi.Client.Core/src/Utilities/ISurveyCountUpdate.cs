/*
 * Contract for raising or lowering a survey's counts from an interview result, and for
 * incrementing the successful count for quota levels, which returns a string.
 */
using Nfield.Capi.Client.Core.ClientData;
using TordeRia.Nfield.Models;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface ISurveyCountUpdate
    {
        void UpdateSurveyCounts(InterviewResult interviewResult, Survey survey, bool isIncrement);

        string IncrementSuccessfulCount(Survey survey, string samplingPointId, string quotaLevels, bool markLevels);
    }
}
