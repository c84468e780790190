/*
 * Links a survey id to the media file lists that belong to that survey.
 */
using System;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class SurveyMediaFiles
    {
        public string SurveyId { get; set; }
        public MediaDownloadFiles MediaDownloadFiles { get; set; }
    }
}
