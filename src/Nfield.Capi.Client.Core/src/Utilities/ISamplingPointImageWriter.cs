/*
 * Contract for saving sampling point images that arrive as numbered zip chunks, unzipping
 * numberOfChunks of them for the given sampling points, and deleting image files by name.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface ISamplingPointImageWriter
    {
        void SaveSamplingPointImagesZip(string surveyId, byte[] data, int chunk);

        void UnzipSamplingPointImages(string surveyId, IEnumerable<SamplingPoint> samplingPointsWithImages, int numberOfChunks);

        void DeleteSamplingPointImageFiles(string surveyId, IEnumerable<string> fileNames);
    }
}
