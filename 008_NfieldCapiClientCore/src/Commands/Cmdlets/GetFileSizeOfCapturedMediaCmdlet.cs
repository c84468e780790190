/*
 * Sums the sizes in bytes of the files in a survey's folder under the captured media path,
 * returning 0 when that folder does not exist.
 */
using System.IO;
using System.Linq;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetFileSizeOfCapturedMedia")]
    internal sealed class GetFileSizeOfCapturedMediaCmdlet : CmdletWithResultBase<long, SurveyIdParameters>
    {
        private readonly ILogger _log;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;

        public GetFileSizeOfCapturedMediaCmdlet(ILogger log, IFileAccess fileAccess, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");

            this._log = log.ForContext(this.GetType());
            this._fileAccess = fileAccess;
            this._pathProvider = pathProvider;
        }

        protected override long Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            string surveyId = parameters.SurveyId;

            this._log.WithCustomProperty("SurveyId", surveyId).Debug("Getting size of the media files for survey");

            long totalSize = 0;
            // Example: with CapturedMediaPath media and survey S1 the folder is media\S1; if it
            // holds files of 100 and 250 bytes the result is 350.
            string itemDirectoryPath = Path.Combine(this._pathProvider.CapturedMediaPath, surveyId);

            if (!this._fileAccess.FolderExists(itemDirectoryPath))
            {
                return totalSize;
            }

            // Aggregate is seeded with 0, so an existing but empty folder also yields 0; which
            // files are listed, and whether subfolders count, is up to IFileAccess.GetFiles.
            return this._fileAccess.GetFiles(itemDirectoryPath).Aggregate(totalSize, (current, file) => current + this._fileAccess.GetFileLength(file));
        }
    }
}
