/*
 * Builds a Survey for one survey id from three server downloads that the parallel handler runs:
 * the details JSON, the work package JSON, and the settings fetched through the
 * DownloadSurveySettings cmdlet via the cmdlet invoker. Each download fills a local of Execute
 * through an out parameter, and Execute reads those locals only after the handler returns.
 * DownloadDetails turns read failures into an exception, while DownloadWorkPackage leaves a
 * missing or unreadable work package null. The quota target type from the details is appended as
 * an extra setting, and the interviewer id comes from the current user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Threading;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("DownloadSurveyDetails")]
    internal sealed class DownloadSurveyDetailsCmdlet : CmdletWithResultBase<Survey, SurveyIdParameters>
    {
        private readonly IClientSession _clientSession;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ILogger _log;
        private readonly IParallelHandler _parallelHandler;

        public DownloadSurveyDetailsCmdlet(ILogger log, ICmdletInvoker cmdletInvoker, IClientSessionProvider clientSessionProvider, IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");

            _log = log.ForContext(GetType());
            _cmdletInvoker = cmdletInvoker;
            // The session is read once here, so this instance keeps using the session that was
            // current when it was built.
            _clientSession = clientSessionProvider.CurrentSession;
            _parallelHandler = parallelHandler;
        }

        protected override Survey Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var surveyId = parameters.SurveyId;

            // These initial values only satisfy definite assignment, since the compiler can't see
            // that the actions run; workPackage alone may still be null afterwards.
            var survey = new JObject();
            JObject workPackage = null;
            var settings = new List<SurveySetting>();

            var actions = new List<Action>
                         {
                               () => DownloadDetails(surveyId, out survey),
                               () => DownloadWorkPackage(surveyId, out workPackage),
                               () => DownloadSurveySettings(surveyId, out settings),
                         };
            try
            {
                _parallelHandler.Execute(actions);
            }
            catch (Exception e)
            {
                // A wrapping exception is unwrapped one level and its inner exception is rethrown
                // with its original stack trace, so callers see, for example, the
                // InvalidOperationException from DownloadDetails; an exception without an inner
                // one is rethrown as is.
                if (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                throw;
            }

            var surveyName = (string)survey["SurveyName"];

            // QuotaTargetType comes from the details JSON, not from the settings download; when
            // the key is missing the setting is still added, with a null Value.
            settings.Add(new SurveySetting
                             {
                                 SurveyId = (string)survey["SurveyId"],
                                 Setting = SurveySettingDefinition.QuotaTargetType,
                                 Value = (string)survey[SurveySettingDefinition.QuotaTargetType]
                             });

            // WorkPackage is the quota node serialized without indentation, or null when there is
            // no work package or no quota node; the description falls back to an empty string and
            // the QuickCode hash to "unknown".
            return new Survey
                       {
                           SurveyId = (string)survey["SurveyId"],
                           SurveyName = surveyName,
                           Settings = settings,
                           WorkPackage = workPackage?["quota"]?.ToString(Newtonsoft.Json.Formatting.None), // Ok since this is the server generated format
                           WorkPackageDescription = (workPackage?["description"] != null ? (string)workPackage["description"] : string.Empty),
                           Translations = ParseTranslations(survey),
                           InterviewerId = CurrentUser.Current.InterviewerId,
                           QuickCodeMD5 = (string)survey["QuickCodeMD5"] ?? "unknown",
                           QuickCodeAccessUrl = (string)survey["QuickCodeAccessUrl"],
                           InstructionsPdfMd5 = (string)survey["InstructionsPdfMD5"],
                           InstructionsPdfAccessUrl = (string)survey["InterviewerInstructionsPdfAccessUrl"]
                       };
        }

        internal void DownloadDetails(string surveyId, out JObject survey)
        {
            var stream = _clientSession.OpenRead("Surveys/" + surveyId, false);

            // OpenRead sits outside this try, so its own errors propagate unchanged; any later
            // failure, including the null check below, becomes a new InvalidOperationException
            // without the original attached.
            try
            {
                using (var reader = new Newtonsoft.Json.JsonTextReader(new System.IO.StreamReader(stream)))
                {
                    var byteCount = stream.Length;
                    // Once the reader owns the stream the local is cleared, so the catch disposes
                    // it only when the failure comes before this point.
                    stream = null;

                    _log.WithCustomProperty("SurveyId", surveyId)
                        .WithCustomProperty("ByteCount", byteCount)
                        .Debug("Downloading details for survey");

                    survey = JObject.Load(reader);
                    if (survey == null) throw new InvalidOperationException("No valid response from server");
                    var surveyName = (string)survey["SurveyName"];

                    _log.WithCustomProperty("SurveyName", surveyName).Debug("Downloaded survey");
                }
            }
            catch
            {
                stream?.Dispose();
                throw new InvalidOperationException("No valid response from server");
            }
        }

        /// <summary>
        /// Same pattern as DownloadWorkPackageCmdlet: the inner catch turns any read or parse
        /// failure into null, and only errors from OpenRead reach the outer handlers.
        /// </summary>
        internal void DownloadWorkPackage(string surveyId, out JObject workpackage)
        {
            _log.WithCustomProperty("SurveyId", surveyId).Debug("Download workPackage for survey");
            workpackage = null;
            try
            {
                var stream = _clientSession.OpenRead("WorkPackage/" + surveyId, false);

                try
                {
                    using (var reader = new Newtonsoft.Json.JsonTextReader(new System.IO.StreamReader(stream)))
                    {
                        var byteCount = stream.Length;
                        stream = null;

                        _log.WithCustomProperty("SurveyId", surveyId)
                            .WithCustomProperty("ByteCount", byteCount)
                            .Debug("Download workPackage for survey");

                        workpackage = JObject.Load(reader);
                    }
                }
                catch
                {
                    stream?.Dispose();
                    workpackage = null;
                }
            }
            catch (System.Net.WebException e)
            {
                _log.WithCustomProperty("SurveyId", surveyId).Error(e, "DownloadWorkPackage WebException");
                var response = e.Response as System.Net.HttpWebResponse;
                // A 404 means there is no work package and leaves the value null; any other
                // WebException, including one without an HTTP response, is rethrown, and non-web
                // failures are logged and give null.
                if (response == null || response.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                _log.WithCustomProperty("SurveyId", surveyId).Error(e, "DownloadWorkPackage Exception");
                workpackage = null;
            }
        }

        internal void DownloadSurveySettings(string surveyId, out List<SurveySetting> settings)
        {
            // ToList lets Execute append the quota target type setting to the list.
            settings = _cmdletInvoker.DownloadSurveySettings(surveyId).ToList();
        }

        /// <summary>
        /// Creates one entry per element of the Translations array, each stamped with the survey's
        /// id; a survey without that key yields an empty list rather than null.
        /// </summary>
        internal static IEnumerable<SurveyTranslations> ParseTranslations(JObject survey)
        {
            var translations = new List<SurveyTranslations>();
            var surveyTranslations = survey["Translations"];
            if (surveyTranslations != null)
            {
                foreach (var translation in surveyTranslations)
                {
                    translations.Add(new SurveyTranslations
                    {
                        SurveyId = (string)survey["SurveyId"],
                        LanguageName = (string)translation["LanguageName"],
                        TranslationName = (string)translation["TranslationName"],
                        TranslationText = (string)translation["TranslationText"]
                    });
                }
            }

            return translations;
        }
    }
}
