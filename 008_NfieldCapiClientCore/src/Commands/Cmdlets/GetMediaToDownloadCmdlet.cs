/*
 * Chooses which server media files a survey needs locally: a server entry is kept when its file
 * name is absent from the local list, or when its local copy's hash no longer matches the server
 * hash.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetMediaToDownload")]
    internal sealed class GetMediaToDownloadCmdlet : CmdletWithResultBase<IEnumerable<FileWithHash>, GetMediaToDownloadParameters>
    {
        private readonly IFileHasher _fileHasher;

        public GetMediaToDownloadCmdlet(IFileHasher fileHasher)
        {
            Ensure.ArgumentNotNull(fileHasher, "fileHasher");

            this._fileHasher = fileHasher;
        }

        protected override IEnumerable<FileWithHash> Execute(GetMediaToDownloadParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            string surveyId = parameters.SurveyId;
            IEnumerable<FileWithHash> mediaListFromServer = parameters.MediaOnServer;
            List<string> localMedia = parameters.LocalMedia.ToList();
            string folder = Path.Combine(parameters.LocalFilePath, surveyId);

            // The || short-circuits, so hashes are computed only for files already present; Where
            // is deferred, so hashing runs when the result is enumerated and again on each
            // enumeration. Example: server has a.jpg and b.jpg, local has a.jpg with a matching
            // hash, result is b.jpg.
            return mediaListFromServer.Where(m => !localMedia.Contains(m.FileName) || this.IsHashChanged(folder, m));
        }

        private bool IsHashChanged(string folder, FileWithHash file)
        {
            return this._fileHasher.IsHashChanged(Path.Combine(folder, file.FileName), file.Hash);
        }
    }
}
