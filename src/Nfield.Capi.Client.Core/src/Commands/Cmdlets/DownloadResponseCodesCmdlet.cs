/*
 * Fetches all response codes from the server and stores them in the response-codes repository. It
 * takes no parameters and returns nothing.
 */
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("DownloadResponseCodes")]
    internal sealed class DownloadResponseCodesCmdlet : CmdletBaseAsync
    {
        private readonly ILogger _log;
        private readonly IResponseCodesRepository _responseCodesRepository;
        private readonly IResponseCodesClient _responseCodesClient;

        public DownloadResponseCodesCmdlet(ILogger logger, IResponseCodesRepository responseCodesRepository, IResponseCodesClient responseCodesClient)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(responseCodesRepository, nameof(responseCodesRepository));
            Ensure.ArgumentNotNull(responseCodesClient, nameof(responseCodesClient));

            // Log entries are tagged with this cmdlet's type as the source context.
            _log = logger.ForContext(GetType());
            _responseCodesRepository = responseCodesRepository;
            _responseCodesClient = responseCodesClient;
        }

        protected override async Task ExecuteAsync()
        {
            _log.Debug("Downloading response codes");
            // The repository is only written after the fetch completes. If the client throws, the
            // exception propagates and the stored codes are left untouched.
            var allCodesInfo = await _responseCodesClient.GetAsync(CancellationToken).ConfigureAwait(false);
            _responseCodesRepository.SetResponseCodesForDomain(allCodesInfo);
        }
    }
}
