/*
 * Computes the total byte size of the current domain's vault. It locates the vault folder through
 * the path provider and returns 0 if it is missing. Otherwise it adds up the lengths of the files
 * listed in each folder that GetFolderLocations returns for the vault.
 */
using System.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetSizeOfDomainVaultFolder")]
	internal sealed class GetSizeOfDomainVaultFolderCmdlet : CmdletWithResultBase<long>
	{
		private readonly ILogger _log;
		private readonly IFileAccess _fileAccess;
		private readonly IPathProvider _pathProvider;
		private readonly ICurrentUser _currentUser;

		public GetSizeOfDomainVaultFolderCmdlet(
			ILogger log,
			IFileAccess fileAccess,
			IPathProvider pathProvider,
			ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(fileAccess, "fileAccess");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

			_log = log.ForContext(GetType());
			_fileAccess = fileAccess;
			_pathProvider = pathProvider;
			_currentUser = currentUser;
		}

		protected override long Execute()
		{
			_log.Debug("Getting size of the domain's vault folder");

			// The running total starts as a long so large vaults sum without int overflow. It is
			// also the value returned when the vault is absent.
			var totalSize = 0l;
			var vaultPath = _pathProvider.PathForDomainVaultFolder(_currentUser.DomainId);

			if (!_fileAccess.FolderExists(vaultPath))
				return totalSize;

			// Files are read per subfolder location, not from vaultPath itself. For example,
			// folders holding files of 100 and 200 bytes and of 50 bytes give 350.
			foreach (var projectFolder in _fileAccess.GetFolderLocations(vaultPath))
			{
				var files = _fileAccess.GetFiles(projectFolder);
				totalSize += files.Sum(x => _fileAccess.GetFileLength(x));
			}

			return totalSize;
		}
	}
}
