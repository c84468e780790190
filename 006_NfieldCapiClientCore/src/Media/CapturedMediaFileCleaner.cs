using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(ICapturedMediaFileCleaner), Behavior = BindingBehavior.Singleton)]
    internal class CapturedMediaFileCleaner : ICapturedMediaFileCleaner
    {
        private readonly ILogger _log;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;
        private readonly Repositories.IInterviewResultsRepository _interviewResultsRepository;

        public CapturedMediaFileCleaner(ILogger log, IFileAccess fileAccess, IPathProvider pathProvider, Repositories.IInterviewResultsRepository interviewResultsRepository)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            
            _log = log.ForContext(GetType());
            _fileAccess = fileAccess;
            _pathProvider = pathProvider;
            _interviewResultsRepository = interviewResultsRepository;
        }

        /// <summary>
        /// Deletes files of one interview whose names start with its id, except those listed, their
        /// ".hmac512" companions and *REC "silent" recordings.
        /// </summary>
        public void CleanInterviewFilesExcept(string surveyId, string interviewId, IEnumerable toKeep)
        {
            var mediaFolder = _pathProvider.GetPathForCapturedMediaFolder(surveyId);

            if (!_fileAccess.FolderExists(mediaFolder))
            {
                return;
            }
            var allFilesInFolder = _fileAccess.GetFiles(mediaFolder);

            List<string> toKeepFileWithKeys;
            // The list may hold full paths or bare names; each entry is checked both ways against
            // every file.
            var list = toKeep as string[] ?? toKeep.Cast<string>().ToArray();
            {
                // Each kept file keeps its ".hmac512" key file, e.g. "a.jpg" also keeps
                // "a.jpg.hmac512".
                var keysWithExtesion = list.Select(i => i + ".hmac512");
                toKeepFileWithKeys = keysWithExtesion.Concat(list).ToList();
            }

            // Matching on the id prefix is case-insensitive, and an empty folder or list deletes
            // nothing beyond these rules.
            var listToDelete = allFilesInFolder.Where(f =>
            {
                var fileName = Path.GetFileName(f);
                return  fileName != null && fileName.StartsWith(interviewId, StringComparison.OrdinalIgnoreCase) &&
                    !toKeepFileWithKeys.Contains(f) && !toKeepFileWithKeys.Contains(fileName) &&
                    !fileName.StartsWith(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", interviewId, "silent"), StringComparison.OrdinalIgnoreCase);
            });

            foreach (var fileToDelete in listToDelete)
            {
                _log.Information("Deleting unreferenced captured media file:{0}", fileToDelete);
                _fileAccess.DeleteFile(fileToDelete);
            }
        }

        /// <summary>
        /// Files whose name starts with no stored result's interview id are moved, not deleted,
        /// into the survey vault folder for the current user's domain.
        /// </summary>
        public void CleanAll(string surveyId)
        {
            var mediaFolder = _pathProvider.GetPathForCapturedMediaFolder(surveyId);

            if (!_fileAccess.FolderExists(mediaFolder))
            {
                return;
            }

            var allFilesInFolder = _fileAccess.GetFiles(mediaFolder);
            var interviewResults = _interviewResultsRepository.FindResultsForSurvey(surveyId).ToList();

            foreach (var file in allFilesInFolder)
            {
                var fileName = Path.GetFileName(file);
                // With no results for the survey every file in the folder is moved.
                if (fileName != null && !interviewResults.Any(i => fileName.StartsWith(i.InterviewId, StringComparison.OrdinalIgnoreCase)))
                {
                    _log.Error("Captured media file:{0} for survey {1} is unreferenced. It will be moved to a vault folder", file, surveyId);

                    var surveyVaultFilePath = Path.Combine(_pathProvider.PathForSurveyVaultFolder(ClientData.CurrentUser.Current.DomainId, surveyId), fileName);
                    _fileAccess.MoveFile(file, surveyVaultFilePath);
                }
            }
        }
    }
}
