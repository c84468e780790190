namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System.IO;
    using System.Linq;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Logging;
    using Nfield.Capi.Client.Core.Utilities;

    using Serilog;

    /// <summary>
    /// Cmdlet to determine the size of the logs that will be uploaded.
    /// </summary>
    [CmdletDefinition("GetFileSizeOfLogs")]
    internal sealed class GetFileSizeOfLogsCmdlet : CmdletWithResultBase<long>
    {
        private readonly ILogger _log;

        private readonly IFileAccess _fileAccess;

        private readonly IPathProvider _pathProvider;

        private readonly ILogRecycler _logRecycler;

        public GetFileSizeOfLogsCmdlet(ILogger log, IFileAccess fileAccess, IPathProvider pathProvider, ILogRecycler logRecycler)
        {
            TordeRia.Ensure.ArgumentNotNull(log, "log");
            TordeRia.Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            TordeRia.Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            TordeRia.Ensure.ArgumentNotNull(logRecycler, "logRecycler");

            // The logger is tagged with this cmdlet's concrete type, so its entries can be
            // filtered by source.
            this._log = log.ForContext(GetType());
            this._fileAccess = fileAccess;
            this._pathProvider = pathProvider;
            this._logRecycler = logRecycler;
        }

        protected override long Execute()
        {
            // recycle any logs first so that they are included in the size calculation (else we are potentially
            // cutting out some of the logging that occurred up until this point)
            this._log.Verbose("Recycling log in preparation for upload calculation");
            // Recycling must come before the size is summed, because only files already ending in
            // ".closed" are counted below and the log still being written would be left out.
            this._logRecycler.Recycle();

            // calculate the size of the log folder
            this._log.Debug("Getting size of the log files");
            // The folder is per domain, so the size covers only the current user's domain.
            // CurrentUser.Current must be set before this cmdlet runs.
            var logPath = Path.Combine(this._pathProvider.PathForDomainLogs(CurrentUser.Current.DomainId));
            // A missing folder gives 0 rather than an exception. Only ".closed" files are summed,
            // so three closed files of 10, 20 and 30 bytes give 60 and other files add nothing.
            return this._fileAccess.FolderExists(logPath)
                       ? this._fileAccess.GetFiles(logPath)
                             .Where(file => Path.GetExtension(file) == ".closed")
                             .Sum(file => this._fileAccess.GetFileLength(file))
                       : 0L;
        }
    }
}
