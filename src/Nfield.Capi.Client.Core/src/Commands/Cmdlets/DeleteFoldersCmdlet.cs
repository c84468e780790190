/*
 * Deletes the named folders under a root folder through the file access helper. It passes the
 * parameters' root and folder list together with a fixed ".md5" extension argument.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("DeleteFolders")]
	internal sealed class DeleteFoldersCmdlet : CmdletBase<DeleteFoldersParameters>
	{
		private readonly IFileAccess _fileAccess;

		public DeleteFoldersCmdlet(IFileAccess fileAccess)
		{
			Ensure.ArgumentNotNull(fileAccess, "fileAccess");

			_fileAccess = fileAccess;
		}

		protected override void Execute(DeleteFoldersParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			// Other cmdlets, such as DeleteLocalTemplatesCmdlet and DeleteLocalThemesCmdlet, reach
			// this through ICmdletInvoker.DeleteFolders.
			_fileAccess.DeleteFolders(parameters.RootFolder, parameters.FoldersToDelete, ".md5");
		}
	}
}
