/*
 * Fetches a survey's media list from the server as a JSON array and maps each element to a
 * FileWithHash with file name, MD5 content hash, size and an optional shared access URL. Once the
 * readers are built they own the response stream, and the finally block disposes it only if
 * building them failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetSurveyMedia")]
    internal sealed class GetSurveyMediaCmdlet : CmdletWithResultBase<IEnumerable<FileWithHash>, SurveyIdParameters>
    {
        private readonly IClientSession _clientSession;

        public GetSurveyMediaCmdlet(IClientSessionProvider clientSessionProvider)
        {
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");

            this._clientSession = clientSessionProvider.CurrentSession;
        }

        protected override IEnumerable<FileWithHash> Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var surveyId = parameters.SurveyId;

            // The target path is configured for the service itself
            Stream stream = null;
            try
            {
                stream = this._clientSession.OpenRead("Survey/" + surveyId + "/Media/List", false);
                using (var jsonReader = new JsonTextReader(new StreamReader(stream)))
                {
                    // Clearing the local hands ownership to the readers, whose disposal closes the
                    // stream, so finally does not dispose it a second time.
                    stream = null;
                    var json = JArray.Load(jsonReader);
                    if (json == null)
                    {
                        throw new InvalidOperationException("No valid response from server");
                    }
                    // JArray.Load has already read the whole array into memory, so this deferred
                    // projection still works after the reader is disposed; an absent FileSize key
                    // gives 0 and an absent SharedAccessUrl gives null.
                    return json.Select(item => new FileWithHash(((string)item["FileName"]), ((string)item["ContentMD5"]), (item["FileSize"] == null) ? (long)0 : (long)item["FileSize"]) { SharedAccessUrl = (item["SharedAccessUrl"] == null) ? (string)null : (string)item["SharedAccessUrl"] });
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }
    }
}
