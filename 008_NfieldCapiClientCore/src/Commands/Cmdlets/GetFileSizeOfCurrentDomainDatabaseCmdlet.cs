/*
 * Returns the length of the current domain's database file, using the path that the database
 * registry holds for the current domain database.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System.IO;
    using Nfield.Capi.Client.Core.DataAccess;
    using Nfield.Capi.Client.Core.Utilities;

    [CmdletDefinition(CmdletNames.GetFileSizeOfCurrentDomainDatabase)]
    public class GetFileSizeOfCurrentDomainDatabaseCmdlet : CmdletWithResultBase<long>
    {
        private readonly IFileAccess _fileAccess;
        private readonly IDatabaseRegistry _databaseRegistry;

        public GetFileSizeOfCurrentDomainDatabaseCmdlet(IFileAccess fileAccess, IDatabaseRegistry databaseRegistry)
        {
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(databaseRegistry, "databaseRegistry");

            _fileAccess = fileAccess;
            _databaseRegistry = databaseRegistry;
        }

        protected override long Execute()
        {
            // The registry is read on each call, so the size always follows the database that is
            // current at call time.
            return _fileAccess.GetFileLength(_databaseRegistry.CurrentDomainDatabase.Path);
        }
    }
}
