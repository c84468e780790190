/*
 * Deletes the .hmac512 signature files from the captured-media locations of every survey in the
 * domain and logs how many were removed.
 */
using System;
using System.Linq;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using Nfield.Capi.Client.Core.Repositories;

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
            // The survey list is built once, so it can be enumerated for the file search and
            // counted for the log without querying again.
            var surveys = _surveyRepo.FindSurveysForDomain().ToList();
            // The suffix match is ordinal and therefore case-sensitive, so only names ending
            // exactly in lowercase .hmac512 are selected, the name CapturePhotoManager gives
            // signature files.
            var signatureFiles = surveys.SelectMany(s => _fileAccess.GetCapturedMediaFileLocations(_pathProvider.CapturedMediaPath, s.SurveyId)).Where(f => f.EndsWith(".hmac512", StringComparison.Ordinal)).ToList();
            // All matching files are deleted in one call, and an empty list is passed on as is.
            _fileAccess.DeleteFiles(signatureFiles);
            _log.WithCustomProperty("SignatureFileCount", signatureFiles.Count).WithCustomProperty("SurveyCount", surveys.Count).Verbose("Removed media file signatures from surveys in migration.");
        }
    }
}
