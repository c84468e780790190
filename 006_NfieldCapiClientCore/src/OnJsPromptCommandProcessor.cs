using TordeRia;
using TordeRia.Json;
using Nfield.Capi.Client.Core.Commands;
using Serilog;

namespace Nfield.Capi.Client.Core
{
    public class OnJsPromptCommandProcessor
    {
        private const string ApiProtocol = "api://";
        private readonly ILogger _log;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IJsonConverter _jsonConverter;

        public OnJsPromptCommandProcessor(ILogger log, ICommandProcessor commandProcessor, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(commandProcessor, nameof(commandProcessor));
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));

            _log = log.ForContext(GetType());
            _commandProcessor = commandProcessor;
            _jsonConverter = jsonConverter;
        }

        public bool OnJsPrompt(string message, string defaultValue, IJsPromptResult result)
        {
            // Null or empty messages are rejected with an exception rather than returning false.
            Ensure.ArgumentNotNullOrEmptyString(message, nameof(message));

            _log.Debug("OnJsPrompt({0})", message);
            if (message.StartsWith(ApiProtocol, System.StringComparison.Ordinal))
            {
                HandleApiCommand(message, defaultValue, result);
                return true;
            }

            return false;
        }

        private void HandleApiCommand(string message, string defaultValue, IJsPromptResult result)
        {
            string[] commandAndRequestId = message.Substring(ApiProtocol.Length).Split('#');
            string command = commandAndRequestId[0];
            string requestId = commandAndRequestId.Length > 1 ? commandAndRequestId[1] : null;
            // The prompt's default value is passed through to the command processor as its second
            // argument.
            var res = _commandProcessor.ProcessCommand(command, defaultValue, requestId);
            var v = _jsonConverter.SerializeObject(res);
            result.Confirm(v);
        }
    }
}
