/*
 * Fetches one survey's details from Surveys/{surveyId} through the client session captured at
 * construction, reads the whole response as text and deserializes it into a SurveyInfo with the
 * JSON converter.
 */
using System.IO;
using TordeRia;
using TordeRia.Json;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;
using System.Globalization;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetSurvey")]
    internal sealed class GetSurveyCmdlet : CmdletWithResultBase<SurveyInfo, SurveyIdParameters>
    {
        private readonly IClientSession _clientSession;
        private readonly IJsonConverter _jsonConverter;

        public GetSurveyCmdlet(IClientSessionProvider clientSessionProvider, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");

            this._clientSession = clientSessionProvider.CurrentSession;
            this._jsonConverter = jsonConverter;
        }

        protected override SurveyInfo Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            // InvariantCulture keeps the formatting independent of the machine's culture; the ID
            // is inserted as given, without escaping.
            var url = string.Format(CultureInfo.InvariantCulture, "Surveys/{0}", parameters.SurveyId);
            // Disposing the StreamReader also closes the response stream, including when
            // deserialization throws.
            using (var reader = new StreamReader(this._clientSession.OpenRead(url, false)))
            {
                var jsonString = reader.ReadToEnd();
                return this._jsonConverter.DeserializeObject<SurveyInfo>(jsonString, true);
            }
        }
    }
}
