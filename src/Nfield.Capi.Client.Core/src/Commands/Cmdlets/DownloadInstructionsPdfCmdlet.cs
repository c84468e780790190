/*
 * Makes sure a survey's interviewer-instructions PDF on disk matches the expected MD5, and
 * downloads it again when it does not. The file checked is SurveyInstructionsPath/<surveyId>.pdf.
 * New data comes either from the instructions file service, by survey id, or from a given access
 * URI with progress reported to the progress bar. The bytes are then handed to the survey writer
 * together with the expected MD5. The bool result tells the caller whether a download took place.
 */
using System.IO;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using CmdletParameters;
    using Communication;
    using global::Serilog;
    using Utilities;

    [CmdletDefinition("DownloadInstructionsPdf")]
    internal sealed class DownloadInstructionsPdfCmdlet : CmdletWithResultBaseAsync<bool, DownloadInstructionsPdfParameters>
    {
        private readonly ILogger _log;
        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly ISurveyWriter _surveyWriter;
        private readonly IInterviewerInstructionsFileClient _interviewerInstructionsFileClient;
        private readonly IDownloadClient _downloadClient;
        private readonly IProgressBar _progressBar;

        public DownloadInstructionsPdfCmdlet(
            ILogger log,
            IPathProvider pathProvider,
            IFileHasher fileHasher,
            ISurveyWriter surveyWriter,
            IInterviewerInstructionsFileClient interviewerInstructionsFileClient,
            IDownloadClient downloadClient,
            IProgressBar progressBar)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(fileHasher, nameof(fileHasher));
            Ensure.ArgumentNotNull(surveyWriter, nameof(surveyWriter));
            Ensure.ArgumentNotNull(interviewerInstructionsFileClient, nameof(interviewerInstructionsFileClient));
            Ensure.ArgumentNotNull(downloadClient, nameof(downloadClient));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));

            // ForContext(GetType()) tags every log entry from this cmdlet with its type as the
            // source context.
            _log = log.ForContext(GetType());  
            _pathProvider = pathProvider;
            _fileHasher = fileHasher;
            _surveyWriter = surveyWriter;
            _interviewerInstructionsFileClient = interviewerInstructionsFileClient;
            _downloadClient = downloadClient;
            _progressBar = progressBar;
        }

        protected override async Task<bool> ExecuteAsync(DownloadInstructionsPdfParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            var surveyId = parameters.SurveyId;
            var instructionsPdfMd5 = parameters.InstructionsPdfMd5;
            string fullPath = Path.Combine(_pathProvider.SurveyInstructionsPath, surveyId + ".pdf");

            // A single hash comparison decides both whether to download and what to return. True
            // means fresh data was fetched and saved. False means the local file already matched.
            var isHashChanged = _fileHasher.IsHashChanged(fullPath, instructionsPdfMd5);
            if (isHashChanged)
            {
                await this.DownloadNewFileAsync(surveyId, instructionsPdfMd5, parameters.InstructionsPdfAccessUri).ConfigureAwait(false);
            }

            return isHashChanged;
        }

        private async Task DownloadNewFileAsync(string surveyId, string instructionsPdfMd5, string accessUri)
        {
            byte[] data;

            // With no access URI, the file is fetched from the instructions service by survey id.
            // With one, the download client fetches that URI and reports progress.
            if (accessUri == null)
            {
                // The whole PDF is read into memory as a byte array before it is written.
                data = (await _interviewerInstructionsFileClient.GetAsync(surveyId, CancellationToken).ConfigureAwait(false)).Stream.ToByteArray();
            }
            else
            {
                data = await _downloadClient
                        .DownloadDataAsync(
                            accessUri,
                            p => _progressBar.OnDownloadDataProgress(p),
                                CancellationToken)
                        .ConfigureAwait(false);
            }

            // The byte count is logged after the download, so the entry reflects the data actually
            // received.
            _log
                .WithCustomProperty("surveyId", surveyId)
                .WithCustomProperty("ByteCount", data.Length)
                .Debug("Downloading instructions pdf file");

            // The bytes are passed on with the expected MD5 and the ".pdf" extension. How the file
            // is stored is up to the survey writer.
            _surveyWriter.SaveSurveyFile(surveyId, data, instructionsPdfMd5, ".pdf");
        }
    }
}
