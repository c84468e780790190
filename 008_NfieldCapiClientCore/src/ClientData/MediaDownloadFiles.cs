/*
 * Serializable set of media file lists for one survey: server entries with hashes, local survey
 * media names, names in the temporary location, and the entries to download.
 */
using System;
using System.Collections.Generic;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class MediaDownloadFiles
  {
    public IEnumerable<FileWithHash> MediaOnServer { get; set; }
    public IEnumerable<string> LocalSurveyMedia { get; set; }
    public IEnumerable<string> LocalMediaOnTempLocation { get; set; }
    public IEnumerable<FileWithHash> MediaToDownload { get; set; }
  }
}
