/*
 * Lists a survey's media files on the server and wraps each one as a FileWithHash. That object
 * carries the name, content MD5, size and shared access URL. A null server response raises an
 * InvalidOperationException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetSurveyMedia")]
	internal sealed class GetSurveyMediaCmdlet
		: CmdletWithResultBaseAsync<IEnumerable<FileWithHash>, SurveyIdParameters>
	{
		private readonly ISurveyMediaClient _surveyMediaClient;

		public GetSurveyMediaCmdlet(ISurveyMediaClient surveyMediaClient)
		{
			Ensure.ArgumentNotNull(surveyMediaClient, "surveyMediaClient");
			_surveyMediaClient = surveyMediaClient;
		}

		protected override async Task<IEnumerable<FileWithHash>> ExecuteAsync(SurveyIdParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var surveyId = parameters.SurveyId;
			var result = await _surveyMediaClient.ListAsync(surveyId, CancellationToken).ConfigureAwait(false);

			// Unlike GetSurvey, a null response is treated as an error here rather than mapped to
			// an empty result.
			if (result == null)
				throw new System.InvalidOperationException("No valid response from server");

			// Select is deferred, so new FileWithHash objects are created each time the result is
			// enumerated. Callers that keep them should materialize the sequence once.
			return result.Select(item => new FileWithHash(item.FileName, item.ContentMD5, item.FileSize)
			{
				SharedAccessUrl = item.SharedAccessUrl
			});
		}
	}
}
