/*
 * A migration step that deletes every file ending in ".hmac512" from the captured media locations
 * of all surveys in the domain. It then logs how many signature files and surveys it covered.
 */
using TordeRia.DependencyInjection;
using Serilog;
using System;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;
using System.Linq;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Media
{
     [Binding(typeof(IRemoveMediaFileSignaturesHelper))]
    internal class RemoveMediaFileSignaturesHelper : IRemoveMediaFileSignaturesHelper
     {
        private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;
        private readonly ISurveysRepository _surveyRepo;
        private readonly ILogger _log;

        public RemoveMediaFileSignaturesHelper(ISurveysRepository surveys, IFileAccess fileAccess, IPathProvider pathProvider, ILogger log)
        {
            Ensure.ArgumentNotNull(surveys, "surveys");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(log, "log");

            _surveyRepo = surveys;
            _fileAccess = fileAccess;
            _pathProvider = pathProvider;
            _log = log.ForContext(GetType());
        }
        public void RemoveSignatureFiles()
         {
            var surveys = _surveyRepo.FindSurveysForDomain().ToList();
            // This is lazy: the locations are looked up only when the ToList on the filtered
            // sequence runs.
            var capturedFilePaths = surveys.SelectMany(s => _fileAccess.GetCapturedMediaFileLocations(_pathProvider.CapturedMediaPath, s.SurveyId));
            // The suffix match is ordinal, so a file ending in ".HMAC512" is kept. The list is
            // built once, so the set that is deleted and the count that is logged agree.
            var paths = capturedFilePaths.Where(f=>f.EndsWith(".hmac512", StringComparison.Ordinal)).ToList();

            _fileAccess.DeleteFiles(paths);

            _log.WithCustomProperty("SignatureFileCount", paths.Count).WithCustomProperty("SurveyCount", surveys.Count).Information("Removed media file signatures from surveys in migration.");
        }

     }
}
