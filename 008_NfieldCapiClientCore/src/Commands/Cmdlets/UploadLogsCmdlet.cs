/*
 * Uploads the closed log files from the current user's domain log folder to the server, deleting
 * each local file once it has been sent.
 */
using System.Globalization;
using System.IO;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UploadLogs")]
    internal sealed class UploadLogsCmdlet : CmdletBase
    {

        private readonly IClientSession _clientSession;
        private readonly ILogger _log;
        private readonly IFileAccess _fileAccess;
	    private readonly IPathProvider _pathProvider;

		public UploadLogsCmdlet(ILogger log, IClientSessionProvider clientSessionProvider, IFileAccess fileAccess,  IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
		    Ensure.ArgumentNotNull(pathProvider, "pathProvider");
   
            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _fileAccess = fileAccess;
		    _pathProvider = pathProvider;
        }

        protected override void Execute()
        {
            var domainId = CurrentUser.Current.DomainId;
            var interviewerId = CurrentUser.Current.InterviewerId;

            _log.Debug("Uploading capi client logs");

            var logFilesLocation = _fileAccess.GetLogFilesLocation(_pathProvider.PathForDomainLogs(CurrentUser.Current.DomainId));
            foreach (var file in logFilesLocation)
            {
                var tmpFileName = Path.GetFileName(file).NullAsEmpty();

                // Only files whose extension is '.closed', compared case-sensitively, are sent.
                // All other files in the folder are left alone.
                if (tmpFileName.IsNullOrEmpty() || Path.GetExtension(file) != ".closed")
                {
                    continue;
                }

                // For example, domain d1, interviewer i9 and file 'a.closed' give
                // 'CapiClientLog/?domainId=d1&clientInterviewerId=i9&fileName=a.closed'.
                var address =
                    string.Format(CultureInfo.InvariantCulture, "CapiClientLog/?domainId={0}&clientInterviewerId={1}&fileName={2}",
                        domainId, interviewerId, tmpFileName);
                using (var stream = _fileAccess.OpenRead(file))
                {
                    _clientSession.UploadStream(address, tmpFileName, stream);                    
                }

                // Deletion happens after the upload and after the stream is closed. If an upload
                // throws, the loop ends and that file and any later ones stay on disk.
                _fileAccess.DeleteFile(file);
            }
        }
    }
}
