/*
 * Deletes or relocates files in a survey's captured-media folder, matching files to interviews by
 * file-name prefix, ignoring case. Per-interview cleaning deletes files whose names start with the
 * interview id, sparing a keep list together with each kept name's ".hmac512" signature file.
 * Names starting with the id plus "_silent" are handled by a separate flag. CleanAll moves every
 * file whose name starts with no known interview id of the survey into the survey vault folder. A
 * missing folder makes both operations return without doing anything.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(ICapturedMediaFileCleaner), Behavior = BindingBehavior.Singleton)]
    internal class CapturedMediaFileCleaner : ICapturedMediaFileCleaner
    {
        private readonly ILogger _log;

        private readonly IFileAccess _fileAccess;

        private readonly IPathProvider _pathProvider;
        
        private readonly IInterviewResultsRepository    _interviewResultsRepository;

        private readonly ICurrentUser _currentUser;
      
        public CapturedMediaFileCleaner(
            ILogger log,
            IFileAccess fileAccess,
            IPathProvider pathProvider,
            IInterviewResultsRepository interviewResultsRepository,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            _log = log.ForContext(GetType());
            _fileAccess = fileAccess;
            _pathProvider = pathProvider;
            _interviewResultsRepository = interviewResultsRepository;
            _currentUser = currentUser;
        }

        /// <summary>
        /// Full clean: nothing is kept, and silent recordings are deleted too.
        /// </summary>
        public void CleanInterviewFiles(string surveyId, string interviewId)
        {
            CleanInterviewFilesExcept(surveyId, interviewId, new string[0], true);
        }

        /// <summary>
        /// Keeps the listed files and their signature files, and leaves silent recordings in place.
        /// </summary>
        public void CleanInterviewFilesExcept(string surveyId, string interviewId, IEnumerable toKeep)
        {
            CleanInterviewFilesExcept(surveyId, interviewId, toKeep, false);
        }

        /// <summary>
        /// Deletes nothing; both arguments are ignored.
        /// </summary>
        public void CleanTempInterviewFiles(string surveyId, string interviewId) {
            Unused.Parameter(surveyId);
            Unused.Parameter(interviewId);
        }

        private void CleanInterviewFilesExcept(string surveyId, string interviewId, IEnumerable toKeep, bool removeSilentRecordings)
        {
            string filesDir = _pathProvider.GetPathForCapturedMediaFolder(surveyId);
            if (!_fileAccess.FolderExists(filesDir))
            {
                return;
            }
            var allFilesPaths = _fileAccess.GetFiles(filesDir);

            // Each kept entry "x.jpg" yields "x.jpg.hmac512" and "x.jpg". Entries are compared
            // with both the full path and the bare name, so either form works. toKeep is
            // enumerated twice.
            var toKeepFileWithKeys = toKeep.Cast<string>().Select(i => i + ".hmac512").Concat(toKeep.Cast<string>()).ToList();
            
            //The criteria for cleaning for all files are:
            // 1. names starting with interviewId (plus underscore) and not silentRecordings
            // 2. remove silentRecordings
            var filesPathsToDelete =
                from f in allFilesPaths
                let fileName = Path.GetFileName(f)
                let isSilentRecording = fileName != null && fileName.StartsWith(string.Format(CultureInfo.InvariantCulture, interviewId+"_silent"), System.StringComparison.OrdinalIgnoreCase)
                // do not delete key files
                let isCapture = fileName != null && fileName.StartsWith(interviewId, System.StringComparison.OrdinalIgnoreCase) && !toKeepFileWithKeys.Contains(f) && !toKeepFileWithKeys.Contains(fileName)
                where (isSilentRecording && removeSilentRecordings) || ((!isSilentRecording) && isCapture)
                select f;

            // For interviewId "int1": "int1_silent.mpeg4" is deleted only when
            // removeSilentRecordings is true, and is never deleted through the capture rule.
            // "int1_q1.jpg" is deleted unless it or its full path is in the keep list.
            foreach (string fsPath in filesPathsToDelete)
            {
                _log.Debug($"Deleting unreferenced captured media file:{fsPath}");
                _fileAccess.DeleteFile(fsPath);
            }
        }

        /// <summary>
        /// Files are moved, not deleted, and are logged at error level.
        /// </summary>
        public void CleanAll(string surveyId)
        {
            string capturedMediaFolder = _pathProvider.GetPathForCapturedMediaFolder(surveyId);
            if (!_fileAccess.FolderExists(capturedMediaFolder))
            {
                return;
            }

            var allFilesInCapturedMediaFolder =
                _fileAccess.GetFiles(capturedMediaFolder).ToList();

            // Results are loaded once, before the loop, and each file is tested against all of
            // them.
            var interviewIdsForSurvey =
                _interviewResultsRepository.FindResultsForSurvey(surveyId).ToList();

            foreach (string fsPath in allFilesInCapturedMediaFolder)
            {
                // Holds the whole file name, which is tested against each interview id as a
                // prefix.
                var interviewId = Path.GetFileName(fsPath);
                if (interviewId != null &&
                    !interviewIdsForSurvey.Any(i => interviewId.StartsWith(i.InterviewId, System.StringComparison.OrdinalIgnoreCase)))
                {
                    _log.Error(
                        $"Captured media file:{fsPath} for survey {surveyId} is unreferenced. It will be moved to a vault folder"
                    );

                    // The destination is the vault folder for the current user's domain and this
                    // survey, with the same file name.
                    var refSurveyVault =
                        Path.Combine(_pathProvider.PathForSurveyVaultFolder(_currentUser.DomainId, surveyId),
                            interviewId);
                    
                    _fileAccess.MoveFile(fsPath, refSurveyVault);
                }
            }
        }
    }
}
