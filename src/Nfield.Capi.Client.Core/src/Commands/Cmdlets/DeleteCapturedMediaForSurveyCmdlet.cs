/*
 * Deletes the captured-media folder of one survey, together with everything inside it, when that
 * folder exists; the survey id is passed to the path provider as given.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Utilities;

    [CmdletDefinition(CmdletNames.DeleteCapturedMediaForSurvey)]
    internal sealed class DeleteCapturedMediaForSurveyCmdlet : CmdletBase<SurveyIdParameters>
    {
        private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;

        public DeleteCapturedMediaForSurveyCmdlet(IPathProvider pathProvider, IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");

            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
        }

        protected override void Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var surveyId = parameters.SurveyId;

            var capturedMediaFolder = _pathProvider.GetPathForCapturedMediaFolder(surveyId);
            // The existence check makes a missing folder a no-op instead of a failed delete.
            if (_fileAccess.FolderExists(capturedMediaFolder))
            {
                // Passing true removes the subfolders and files as well.
                _fileAccess.DeleteFolder(capturedMediaFolder, true);
            }
        }
    }
}
