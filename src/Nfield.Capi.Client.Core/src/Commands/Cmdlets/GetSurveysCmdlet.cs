/*
 * Returns all surveys from the server exactly as the surveys client delivers them, with no
 * mapping.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetSurveys")]
	internal sealed class GetSurveysCmdlet : CmdletWithResultBaseAsync<IEnumerable<SurveyInfo>>
	{
		private readonly ISurveysClient _surveysClient;

		public GetSurveysCmdlet(ISurveysClient surveysClient)
		{
			Ensure.ArgumentNotNull(surveysClient, "surveysClient");
			_surveysClient = surveysClient;
		}

		/// <summary>
		/// No null check or conversion happens here, so whatever GetAllAsync returns is passed
		/// through to the caller.
		/// </summary>
		protected override async Task<IEnumerable<SurveyInfo>> ExecuteAsync()
		{
			return await _surveysClient.GetAllAsync(CancellationToken).ConfigureAwait(false);
		}
	}
}
