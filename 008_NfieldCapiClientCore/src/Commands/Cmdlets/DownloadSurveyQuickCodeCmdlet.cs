/*
 * Refreshes a survey's local QuickCode file only when the file hasher reports that the expected
 * MD5 differs from the file under the root path, and returns whether that was so. The download
 * goes to a file of the same name under the temp path, through either the session's relative
 * QuickCode route or a fully qualified access URL, and the hash is then written for that temp
 * file.
 */
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Core.CmdletParameters;
using Serilog;
using System.IO;
using Nfield.Capi.Client.Core.Communication;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("DownloadSurveyQuickCode")]
    internal sealed class DownloadSurveyQuickCodeCmdlet : CmdletWithResultBase<bool, DownloadSurveyQuickCodeParameters>
    {
        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly IClientSession _clientSession;

        public DownloadSurveyQuickCodeCmdlet(IPathProvider pathProvider, IFileHasher fileHasher, IClientSessionProvider clientSessionProvider,
            ISurveyWriter surveyWriter)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileHasher, "fileHasher");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");

            _pathProvider = pathProvider;
            _fileHasher = fileHasher;
            _clientSession = clientSessionProvider.CurrentSession;
        }

        protected override bool Execute(DownloadSurveyQuickCodeParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var surveyId = parameters.SurveyId;
            var quickCodeMd5 = parameters.QuickCodeMd5;
            var accessUrl = parameters.QuickCodeAccessUri;

            // Example: survey id S1 gives S1.qck under the root path for the hash comparison and
            // S1.qck under the temp path for the download.
            var destinationPath = Path.Combine(_pathProvider.RootPath, surveyId + ".qck");
            var hashChanged = _fileHasher.IsHashChanged(destinationPath, quickCodeMd5);

            if (hashChanged)
            {
                DownloadQuickCode(surveyId, quickCodeMd5, accessUrl);
            }
            // True means a download was made and finished without throwing; false means nothing
            // was fetched.
            return hashChanged;
        }

        private void DownloadQuickCode(string surveyId, string quickCodeMd5, string accessUrl)
        {
            var temFileName = Path.Combine(_pathProvider.TempPath, surveyId + ".qck");
            // Without an access URL the file is fetched from the session's own QuickCode/{id}
            // route; otherwise the given URL is used as it stands.
            if (accessUrl == null)
            {
                _clientSession.DownloadDataToFile("QuickCode/" + surveyId, temFileName, true, false);
            }
            else
            {
                _clientSession.DownloadDataToFileFromFullyQualifiedUri(accessUrl, temFileName, true, false);
            }
            _fileHasher.WriteHash(temFileName, quickCodeMd5);           
        }
    }
}
