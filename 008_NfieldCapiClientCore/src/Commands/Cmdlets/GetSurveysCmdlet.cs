/*
 * Downloads the list of surveys from the Surveys endpoint through the client session captured at
 * construction and deserializes the full response text into a SurveyInfo array.
 */
using System.Collections.Generic;
using System.IO;
using TordeRia;
using TordeRia.Json;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetSurveys")]
    internal sealed class GetSurveysCmdlet : CmdletWithResultBase<IEnumerable<SurveyInfo>>
    {
        private readonly IClientSession _clientSession;
        private readonly IJsonConverter _jsonConverter;

        public GetSurveysCmdlet(IClientSessionProvider clientSessionProvider, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");

            this._clientSession = clientSessionProvider.CurrentSession;
            this._jsonConverter = jsonConverter;
        }

        protected override IEnumerable<SurveyInfo> Execute()
        {
            // The whole body is read into one string before deserializing; disposing the reader
            // closes the response stream even when deserialization throws.
            using (var reader = new StreamReader(this._clientSession.OpenRead("Surveys", false)))
            {
                var jsonString = reader.ReadToEnd();
                return this._jsonConverter.DeserializeObject<SurveyInfo[]>(jsonString, true);
            }
        }
    }
}
