/*
 * Reports how many bytes of interviewer instructions PDF a survey still needs. It returns 0 when
 * the survey has no instructions MD5 or when the local "<surveyId>.pdf" under the instructions
 * path already matches it. Otherwise it returns the size the server declared.
 */
using System.IO;
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DetermineInterviewerInstructionDownloadSize")]
	internal class DetermineInterviewerInstructionDownloadSizeCmdlet : CmdletWithResultBase<long, SurveyInfoParameters>
	{
		private readonly IPathProvider _pathProvider;
		private readonly IFileHasher _fileHasher;

		public DetermineInterviewerInstructionDownloadSizeCmdlet(IPathProvider pathProvider, IFileHasher fileHasher)
		{
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");
			Ensure.ArgumentNotNull(fileHasher, "fileHasher");

			_pathProvider = pathProvider;
			_fileHasher = fileHasher;
		}

		protected override long Execute(SurveyInfoParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			SurveyInfo surveyInfo = parameters.SurveyInfo;

			// An empty or null MD5 is read as "no instructions", so no hashing is attempted.
			if (string.IsNullOrEmpty(surveyInfo.InterviewerInstructionsMD5))
				return 0;

			var instructionPdfPath = Path.Combine(_pathProvider.SurveyInstructionsPath, surveyInfo.SurveyId + ".pdf");

			// The same path and comparison as DownloadInstructionsPdfCmdlet, so this estimate
			// matches what that cmdlet will fetch.
			if (!_fileHasher.IsHashChanged(instructionPdfPath, surveyInfo.InterviewerInstructionsMD5))
				return 0;

			return surveyInfo.InterviewerInstructionsSize;
		}
	}
}
