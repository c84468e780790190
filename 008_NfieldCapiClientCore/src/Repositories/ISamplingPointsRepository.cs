/*
 * Contract for storing, finding, updating and deleting a survey's sampling points, one at a time
 * or all at once, and for looking up a sampling point's image as a string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISamplingPointsRepository
    {
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        IEnumerable<SamplingPoint> GetSamplingPoints(string surveyId);

        void StoreSamplingPoint(SamplingPoint samplingPoint);

        /// <summary>
        /// Argument order differs: DeleteSamplingPoint takes samplingPointId first, while
        /// FindSamplingPoint and FindSamplingPointImage take surveyId first.
        /// </summary>
        void DeleteSamplingPoint(string samplingPointId, string surveyId);

        void DeleteSamplingPointsForSurvey(string surveyId);

        SamplingPoint FindSamplingPoint(string surveyId, string samplingPointId);

        string FindSamplingPointImage(string surveyId, string samplingPointId);

        void UpdateSamplingPoint(SamplingPoint samplingPoint);
    }
}
