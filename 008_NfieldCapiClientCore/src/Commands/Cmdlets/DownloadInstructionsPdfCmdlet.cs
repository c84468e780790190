/*
 * Downloads a survey's interviewer instructions PDF only when needed and reports whether it did.
 * The local file is expected at the instructions path as "<surveyId>.pdf". It is fetched when its
 * hash differs from the MD5 passed in the parameters. The source is the supplied access URI, or a
 * survey-specific endpoint when that is null. The bytes are handed to the survey writer together
 * with the MD5 and the ".pdf" extension.
 */
using System.IO;
using Serilog;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DownloadInstructionsPdf")]
	internal sealed class DownloadInstructionsPdfCmdlet : CmdletWithResultBase<bool, DownloadInstructionsPdfParameters>
	{
		private readonly ILogger _log;
		private readonly IPathProvider _pathProvider;
		private readonly IFileHasher _fileHasher;
		private readonly IClientSession _clientSession;
		private readonly ISurveyWriter _surveyWriter;

		public DownloadInstructionsPdfCmdlet(ILogger log, IPathProvider pathProvider, IFileHasher fileHasher, IClientSessionProvider clientSessionProvider, ISurveyWriter surveyWriter)
		{
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");
			Ensure.ArgumentNotNull(fileHasher, "fileHasher");
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
			Ensure.ArgumentNotNull(surveyWriter, "surveyWriter");

			// Log entries carry this cmdlet's type as their source context.
			_log = log.ForContext(GetType());
			_pathProvider = pathProvider;
			_fileHasher = fileHasher;
			_clientSession = clientSessionProvider.CurrentSession;
			_surveyWriter = surveyWriter;
		}

		protected override bool Execute(DownloadInstructionsPdfParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			string surveyId = parameters.SurveyId;
			string instructionsPdfMd5 = parameters.InstructionsPdfMd5;
			var filePath = Path.Combine(_pathProvider.SurveyInstructionsPath, surveyId + ".pdf");
			// The same path and MD5 comparison is used by
			// DetermineInterviewerInstructionDownloadSizeCmdlet, so the size estimate and the
			// actual download agree on when a refresh is needed.
			var isChanged = _fileHasher.IsHashChanged(filePath, instructionsPdfMd5);

			if (isChanged)
				DownloadNewFile(surveyId, instructionsPdfMd5, parameters.InstructionsPdfAccessUri);

			// True means a new file was fetched and saved. False means the local copy already
			// matched and nothing was done.
			return isChanged;
		}

		private void DownloadNewFile(string surveyId, string instructionsPdfMd5, string accessUri)
		{
			// A non-null access URI is used as is. Otherwise the session's relative
			// "InterviewerInstructionsFile/<surveyId>" endpoint is requested.
			var url = accessUri == null
				? "InterviewerInstructionsFile/" + surveyId
				: accessUri;

			var instructionPdf = _clientSession.DownloadData(url, true);
			_log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("ByteCount", instructionPdf.Length)
				.Debug("Downloading instructions pdf file");
			// The MD5 is passed along so the writer can store it with the file.
			_surveyWriter.SaveSurveyFile(surveyId, instructionPdf, instructionsPdfMd5, ".pdf");
		}
	}
}
