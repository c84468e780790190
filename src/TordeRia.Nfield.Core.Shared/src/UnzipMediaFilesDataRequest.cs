/*
 * Request data for unzipping a media archive: the owning domain, user and survey, the blob path
 * and zip name, and a background task id.
 */
namespace TordeRia.Nfield
{
    public class UnzipMediaFilesDataRequest
    {
        public string DomainId { get; set; }
        public string UserId { get; set; }
        public string SurveyId { get; set; }

        public string BlobPath { get; set; }
        public string ZipFileName { get; set; }
        public string BackgroundTaskId { get; set; }
    }
}
