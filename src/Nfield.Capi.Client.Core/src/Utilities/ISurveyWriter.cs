/*
 * Contract for a survey's files on disk: saving a survey file with its MD5 and extension, moving
 * it, and deleting survey, instruction and temp files. It also handles media that arrives in
 * numbered zip chunks, which is saved, unzipped or copied for a FileWithHash list, and deleted by
 * name.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface ISurveyWriter
    {
        void SaveSurveyFile(string surveyId, byte[] data, string md5, string fileExtension);

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "We only use languages that support it")]
        void MoveSurveyFile(string surveyId, string fileExtension, string destinationPath = null);

        void DeleteSurveyFiles(string surveyId);

        void SaveSurveyMedia(string surveyId, byte[] data, int chunk);

        void UnzipMedia(string surveyId, IEnumerable<FileWithHash> mediaToDownload, int numberOfChunks);

        void DeleteMediaFiles(string surveyId, IEnumerable<string> fileNames, string path);

        void DeleteInstructionsFile(string surveyId);

        void DeleteSurveyTempFolder(string surveyId);
        
        void CopyMedia(string surveyId, IEnumerable<FileWithHash> mediaToDownload);
    }
}
