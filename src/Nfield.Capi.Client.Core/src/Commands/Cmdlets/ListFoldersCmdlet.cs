/*
 * Returns the folders that the file access layer lists for the path given in the parameters.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("ListFolders")]
	internal sealed class ListFoldersCmdlet : CmdletWithResultBase<IEnumerable<string>, ListFolderParameters>
	{
		private readonly IFileAccess _fileAccess;

		public ListFoldersCmdlet(IFileAccess fileAccess)
		{
			Ensure.ArgumentNotNull(fileAccess, "fileAccess");
			_fileAccess = fileAccess;
		}

		protected override IEnumerable<string> Execute(ListFolderParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");
			var path = parameters.Path;

			// The path is passed through unchanged with no existence check, so the behaviour for a
			// missing folder is whatever GetFolders does.
			return _fileAccess.GetFolders(path);
		}
	}
}
