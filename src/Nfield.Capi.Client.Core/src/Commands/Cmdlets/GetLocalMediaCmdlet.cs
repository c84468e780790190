/*
 * Lists the files returned for a survey's folder under a given root path. The folder is the
 * caller's path with the survey id appended, and an empty sequence comes back when that folder
 * does not exist.
 */
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetLocalMedia")]
	internal sealed class GetLocalMediaCmdlet : CmdletWithResultBase<IEnumerable<string>, GetLocalMediaParameters>
	{
		private readonly IFileAccess _fileAccess;

		public GetLocalMediaCmdlet(IFileAccess fileAccess)
		{
			Ensure.ArgumentNotNull(fileAccess, "fileAccess");
			_fileAccess = fileAccess;
		}

		protected override IEnumerable<string> Execute(GetLocalMediaParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var surveyId = parameters.SurveyId;
			// For example, Path "C:\media" and SurveyId "s1" give "C:\media\s1".
			var localFilePath = System.IO.Path.Combine(parameters.Path, surveyId);

			// The existence check returns an empty sequence rather than null, so callers can
			// enumerate the result directly.
			if (!_fileAccess.FolderExists(localFilePath))
				return Enumerable.Empty<string>();

			return _fileAccess.GetFiles(localFilePath, ".md5");
		}
	}
}
