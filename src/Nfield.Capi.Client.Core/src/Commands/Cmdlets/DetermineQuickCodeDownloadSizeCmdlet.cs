/*
 * Reports the quick code download size for a survey. It returns the survey's QuickCodeSize when
 * the local "<surveyId>.qck" file's hash differs from QuickCodeMD5, and 0 when it matches.
 */
using System.IO;
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DetermineQuickCodeDownloadSize")]
	internal class DetermineQuickCodeDownloadSizeCmdlet : CmdletWithResultBase<long, SurveyInfoParameters>
	{
		private readonly IPathProvider _pathProvider;
		private readonly IFileHasher _fileHasher;

		public DetermineQuickCodeDownloadSizeCmdlet(IPathProvider pathProvider, IFileHasher fileHasher)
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

			// Quick code files sit directly under the root path, not in a survey subfolder.
			string path = Path.Combine(_pathProvider.RootPath, surveyInfo.SurveyId + ".qck");

			// Unlike the instructions check, there is no early return for an empty MD5. Whatever
			// IsHashChanged decides for it is used.
			if (!_fileHasher.IsHashChanged(path, surveyInfo.QuickCodeMD5))
				return 0;

			return surveyInfo.QuickCodeSize;
		}
	}
}
