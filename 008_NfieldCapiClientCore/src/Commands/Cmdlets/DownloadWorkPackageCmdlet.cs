/*
 * Downloads a survey's work package as a JObject, returning null rather than failing when there is
 * none or it can't be read. A 404 from opening the stream, any failure while reading or parsing
 * it, and any non-web exception all give null. Other WebExceptions from opening the stream,
 * including ones without an HTTP response, are rethrown.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("DownloadWorkPackage")]
    internal class DownloadWorkPackageCmdlet : CmdletWithResultBase<JObject, SurveyIdParameters>
    {
        private readonly ILogger _log;
        private readonly IClientSession _clientSession;

        public DownloadWorkPackageCmdlet(ILogger log, IClientSessionProvider clientSessionProvider)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");

            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
        }

        protected override JObject Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var surveyId = parameters.SurveyId;
            JObject workpackage = null;
            _log.WithCustomProperty("SurveyId", surveyId).Verbose("Download workPackage for survey");
            try
            {
                // OpenRead sits outside the inner try, so only its errors reach the WebException
                // and Exception handlers below; the inner catch swallows everything that happens
                // after the stream is open.
                var stream = _clientSession.OpenRead("WorkPackage/" + surveyId, false);

                try
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(stream)))
                    {
                        var byteCount = stream.Length;
                        // Once the reader owns the stream the local is cleared, so the catch
                        // disposes it only if the failure came before this point.
                        stream = null;

                        _log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("ByteCount", byteCount).Verbose("Downloading workPackage for survey");
                        workpackage = JObject.Load(reader);
                    }
                }
                catch
                {
                    stream?.Dispose();
                    return null;
                }
            }
            catch (WebException e)
            {
                _log.Error(e, "DownloadWorkPackage WebException");
                var response = e.Response as HttpWebResponse;
                if (response == null || response.StatusCode != HttpStatusCode.NotFound)
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "DownloadWorkPackage Exception");
                workpackage = null;
            }

            return workpackage;
        }
    }
}
