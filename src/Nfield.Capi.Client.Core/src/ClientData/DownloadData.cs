/*
 * Serializable records of what a download step found: whether the default template changed or is
 * new, the template list and its size, and, per survey, the media on the server, held locally, in
 * a temporary location and still to fetch.
 */
using Nfield.Capi.Client.Core.Utilities;
using System;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class DownloadData
    {
        public bool HasDefaultTemplateChanged { get; set; }
        public bool IsNewDefaultTemplate { get; set; }
        public IEnumerable<TemplateInfo> TemplateList { get; set; }
        public IEnumerable<SurveyMediaFiles> SurveysList { get; set; }
        public long TemplateSize { get; set; }
    }

    [Serializable]
    public class MediaDownloadFiles
    {
        public IEnumerable<FileWithHash> MediaOnServer { get; set; }
        public IEnumerable<string> LocalSurveyMedia { get; set; }
        public IEnumerable<string> LocalMediaOnTempLocation { get; set; }
        public IEnumerable<FileWithHash> MediaToDownload { get; set; }
    }

    [Serializable]
    public class SurveyMediaFiles
    {
        public string SurveyId { get; set; }
        public MediaDownloadFiles MediaDownloadFiles { get; set; }
    }
}
