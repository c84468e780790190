/*
 * Reports the total size in bytes of the current domain's closed log files as a long. It first
 * asks the log recycler to recycle, then resolves the domain's log folder through the path
 * provider. It then sums the length of every file there whose extension is exactly ".closed". A
 * missing folder gives 0.
 */
using System.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetFileSizeOfLogs")]
	internal sealed class GetFileSizeOfLogsCmdlet : CmdletWithResultBase<long>
	{
		private readonly ILogger _log;
		private readonly IFileAccess _fileAccess;
		private readonly IPathProvider _pathProvider;
		private readonly ILogRecycler _logRecycler;
		private readonly ICurrentUser _currentUser;

		public GetFileSizeOfLogsCmdlet(
			ILogger log,
			IFileAccess fileAccess,
			IPathProvider pathProvider,
			ILogRecycler logRecycler,
			ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(fileAccess, "fileAccess");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");
			Ensure.ArgumentNotNull(logRecycler, "logRecycler");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

			// The logger is scoped to this cmdlet's concrete type, so its entries carry that
			// source context.
			_log = log.ForContext(GetType());
			_fileAccess = fileAccess;
			_pathProvider = pathProvider;
			_logRecycler = logRecycler;
			_currentUser = currentUser;
		}

		protected override long Execute()
		{
			_log.Information("Recycling log in preparation for upload calculation");
			// Recycling runs before the folder is listed, so any files the recycler changes are
			// already in place when they are counted.
			_logRecycler.Recycle();

			_log.Debug("Getting size of the log files");

			var logFolder = System.IO.Path.Combine(_pathProvider.PathForDomainLogs(_currentUser.DomainId));

			if (!_fileAccess.FolderExists(logFolder))
				return 0l;

			// The extension test is a case-sensitive string comparison. For example,
			// "a.log.closed" counts and "a.log" does not, so a folder holding only those two files
			// yields the length of the first.
			return
				_fileAccess.GetFiles(logFolder)
					        .Where (file => System.IO.Path.GetExtension (file)==".closed")
						.Sum(file => _fileAccess.GetFileLength(file));
		}
	}
}
