/*
 * Manages the sampling points within a survey: store, update, find, delete one or all, and fetch
 * an image as a string. FindSamplingPoint takes the survey id first, while DeleteSamplingPoint
 * takes the sampling point id first.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISamplingPointsRepository
    {
        IEnumerable<SamplingPoint> GetSamplingPoints(string surveyId);

        void StoreSamplingPoint(SamplingPoint samplingPoint);

        void DeleteSamplingPoint(string samplingPointId, string surveyId);

        void DeleteSamplingPointsForSurvey(string surveyId);

        SamplingPoint FindSamplingPoint(string surveyId, string samplingPointId);
        string FindSamplingPointImage(string surveyId, string samplingPointId);
        void UpdateSamplingPoint(SamplingPoint samplingPoint);
    }
}
