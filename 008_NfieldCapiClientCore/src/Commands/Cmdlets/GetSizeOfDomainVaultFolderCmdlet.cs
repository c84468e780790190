/*
 * Adds up the sizes of the files in each subfolder of the current user's domain vault folder and
 * returns the total, or 0 when that folder does not exist. Only the subfolders returned by
 * GetFolderLocations are listed for files; files lying directly in the domain folder are not
 * queried.
 */
using TordeRia;
using System.Linq;

using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Utilities;

    [CmdletDefinition(CmdletNames.GetSizeOfDomainVaultFolder)]
    internal sealed class GetSizeOfDomainVaultFolderCmdlet : CmdletWithResultBase<long>
    {
        private readonly ILogger _log;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;

        public GetSizeOfDomainVaultFolderCmdlet(ILogger log, IFileAccess fileAccess, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");

            _log = log.ForContext(GetType());
            _fileAccess = fileAccess;
            _pathProvider = pathProvider;
        }

        protected override long Execute()
        {
            _log.Debug("Getting size of the domain's vault folder");
            
            // The accumulator is a long so large totals do not overflow an int.
            var size = 0L;

            var domainVaultPath = _pathProvider.PathForDomainVaultFolder(CurrentUser.Current.DomainId);

            if (!_fileAccess.FolderExists(domainVaultPath))
            {
                // A missing vault folder yields 0 instead of an error.
                return size;
            }

            var surveyFolders = _fileAccess.GetFolderLocations(domainVaultPath);
            foreach (var surveyFolder in surveyFolders)
            {
                var files = _fileAccess.GetFiles(surveyFolder);
                // A subfolder holding files of 100 and 250 bytes adds 350 to the total.
                size += files.Sum(x => _fileAccess.GetFileLength(x));
            }

            return size;
        }
    }
}
