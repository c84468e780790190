/*
 * Returns the subfolders of a caller-supplied path as reported by IFileAccess.GetFolders.
 */
using System.Collections.Generic;
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("ListFolders")]
    internal sealed class ListFoldersCmdlet : CmdletWithResultBase<IEnumerable<string>, ListFolderParameters>
    {
        private readonly IFileAccess _fileAccess;

        public ListFoldersCmdlet(IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            this._fileAccess = fileAccess;
        }

        protected override IEnumerable<string> Execute(ListFolderParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            string path = parameters.Path;

            // No existence check is made here, unlike the media cmdlets, so a missing path is
            // handled however GetFolders handles it.
            return this._fileAccess.GetFolders(path);
        }
    }
}
