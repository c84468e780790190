/*
 * Fetches the domain's response codes from the server's "ResponseCodes" resource. It reads the
 * whole response as text, deserializes it into an array of ResponseCode, and replaces the
 * repository's response codes for the domain with that array. It takes no parameters and returns
 * nothing; failures from the session, converter or repository propagate to the caller.
 */
using System.IO;
using Serilog;
using TordeRia;
using TordeRia.Json;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DownloadResponseCodes")]
	internal sealed class DownloadResponseCodesCmdlet : CmdletBase
	{
		private readonly ILogger _log;
		private readonly IClientSession _clientSession;
		private readonly IJsonConverter _jsonConverter;
		private readonly IResponseCodesRepository _responseCodesRepository;

		public DownloadResponseCodesCmdlet(ILogger logger, IClientSessionProvider clientSessionProvider, IJsonConverter jsonConverter, IResponseCodesRepository responseCodesRepository)
		{
			Ensure.ArgumentNotNull(logger, "logger");
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
			Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
			Ensure.ArgumentNotNull(responseCodesRepository, "responseCodesRepository");

			_log = logger.ForContext(GetType());
			_clientSession = clientSessionProvider.CurrentSession;
			_jsonConverter = jsonConverter;
			_responseCodesRepository = responseCodesRepository;
		}

		protected override void Execute()
		{
			_log.Debug("Downloading response codes");
			// The using block disposes the reader, and with it the stream from OpenRead, even when
			// deserialization or the repository call throws.
			using (var reader = new StreamReader(_clientSession.OpenRead("ResponseCodes", false)))
			{
				var json = reader.ReadToEnd();
				var responseCodes = _jsonConverter.DeserializeObject<ResponseCode[]>(json, true);

				// Stored while still inside the using block. The stream is closed only after the
				// repository has the codes.
				_responseCodesRepository.SetResponseCodesForDomain(responseCodes);
			}
		}
	}
}
