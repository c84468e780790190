/*
 * Reports byte counts for three kinds of local data: the captured media of one survey, the file of
 * the current domain database, and the default template. The media count sums the lengths of the
 * files found in a folder named after the survey under the captured media path, and is 0 when that
 * folder is absent. The database count is the length of the single file at the registry's current
 * domain database path. The template count is not read from disk. It is the size stored for the
 * current user, reported only while the template writer says the default template differs from the
 * user's hash, and 0 otherwise.
 */
using Serilog;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;
using System.Linq;
using System.IO;
using TordeRia;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    #region Cmdlets
    
    /// <summary>
    /// Retrieves the used disk space of the current capi device in bytes for capturedMedia
    /// </summary>
    [CmdletDefinition("GetFileSizeOfCapturedMedia")]
    internal sealed class GetFileSizeOfCapturedMediaCmdlet : CmdletWithResultBase<long, SurveyIdParameters>
    {
        #region Private Members

        private readonly ILogger _log;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;

        #endregion

        #region Ctor

        public GetFileSizeOfCapturedMediaCmdlet(ILogger log, IFileAccess fileAccess, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));

            // Scoping the logger to this type tags every entry it writes with this cmdlet as the
            // source context.
            this._log = log.ForContext<GetFileSizeOfCapturedMediaCmdlet>();
            this._fileAccess = fileAccess;
            this._pathProvider = pathProvider;
        }

        #endregion

        #region Methods

        protected override long Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));
            var surveyId = parameters.SurveyId;

            _log.WithCustomProperty("surveyId", surveyId).Debug("Getting size of the media files for survey");
            long usedDiskSpace = 0;

            // The survey id is used directly as the folder name, so the media of different surveys
            // sit in separate folders under the same root.
            string filePath = Path.Combine(_pathProvider.CapturedMediaPath, surveyId);

            // A survey that has never captured media has no folder, and returning the zero seed
            // here avoids listing a folder that does not exist.
            if (!_fileAccess.FolderExists(filePath))
            {
                return usedDiskSpace;
            }

            // Folds the file lengths into the zero seed. For files of 100 and 250 bytes the result
            // is 350, and an empty folder gives 0.
            return _fileAccess.GetFiles(filePath).Aggregate(usedDiskSpace, (current, file) => current + _fileAccess.GetFileLength(file));
        }

        #endregion
    }

    /// <summary>
    /// Retrieves the used disk space of the current capi device in bytes for the current domain database.
    /// </summary>
    [CmdletDefinition("GetFileSizeOfCurrentDomainDatabase")]
    public class GetFileSizeOfCurrentDomainDatabaseCmdlet : CmdletWithResultBase<long>
    {
        #region Private Members
        
        private readonly IFileAccess _fileAccess;
        private readonly DataAccess.IDatabaseRegistry _databaseRegistry;

        #endregion

        #region Ctor

        public GetFileSizeOfCurrentDomainDatabaseCmdlet(IFileAccess fileAccess, DataAccess.IDatabaseRegistry databaseRegistry)
        {
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            Ensure.ArgumentNotNull(databaseRegistry, nameof(databaseRegistry));

            _fileAccess = fileAccess;
            _databaseRegistry = databaseRegistry;
        }

        #endregion

        #region Methods

        protected override long Execute()
        {
            // Only the size of the database file itself is counted. The current domain database is
            // read from the registry at call time, so the result follows whichever domain is
            // current when the cmdlet runs.
            return _fileAccess.GetFileLength(_databaseRegistry.CurrentDomainDatabase.Path);
        }

        #endregion
    }

    /// <summary>
    /// Retrieves the used disk space of the current capi device in bytes for the default template.
    /// </summary>
    [CmdletDefinition("GetFileSizeOfDefaultTemplate")]
    internal class GetFileSizeOfDefaultTemplateCmdlet : CmdletWithResultBase<long>
    {
        #region Private Members

        private readonly ITemplateWriter _templateWriter;
        private readonly ICurrentUser _currentUser;

        #endregion

        #region Ctor

        public GetFileSizeOfDefaultTemplateCmdlet(ITemplateWriter templateWriter, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(templateWriter, nameof(templateWriter));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _templateWriter = templateWriter;
            _currentUser = currentUser;
        }

        #endregion

        #region Methods

        protected override long Execute()
        {
            var defaultTemplateHash = _currentUser.DefaultTemplateHash;
            // An unchanged default template needs nothing new and counts as 0.
            // PrepareDownloadCmdlet adds this value into its total template download size.
            if (!_templateWriter.HasDefaultTemplateChanged(defaultTemplateHash))
            {
                return 0;
            }

            // The size comes from the current user's stored data, not from a file on disk.
            return _currentUser.DefaultTemplateSize;
        }

        #endregion
    }

    #endregion
}
