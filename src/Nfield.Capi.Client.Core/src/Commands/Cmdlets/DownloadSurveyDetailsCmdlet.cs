/*
 * Assembles one Survey record for a survey id from three sources, fetched one after another: the
 * survey itself from the surveys client, its work package as JSON from the work package client,
 * and its settings through the cmdlet invoker. The survey call comes first because its quota
 * target type is appended to the settings list as one more setting. From the work package only the
 * "quota" object, written as compact JSON, and the "description" string are kept. Missing pieces
 * get fixed fallbacks: an empty description, an empty translation list and "unknown" for the quick
 * code hash. The interviewer id comes from the current user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using TordeRia;
using TordeRia.Json;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;

// ReSharper disable once CheckNamespace
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Download the survey details of the selected survey.
    /// </summary>
    [CmdletDefinition("DownloadSurveyDetails")]
    internal sealed class DownloadSurveyDetailsCmdlet : CmdletWithResultBaseAsync<Survey, SurveyIdParameters>
    {
        #region Private Members

        private readonly ILogger _log;
        private readonly ISurveysClient _surveysClient;
        private readonly IWorkPackageClient _workPackageClient;
        private readonly IJsonConverter _jsonConverter;
        private readonly ICurrentUser _currentUser;
        private readonly ICmdletInvoker _cmdletInvoker;

        #endregion

        #region Ctor

        public DownloadSurveyDetailsCmdlet(ILogger log, ICmdletInvoker cmdletInvoker, ISurveysClient surveysClient, IWorkPackageClient workPackageClient, IJsonConverter jsonConverter, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(surveysClient, "surveysClient");
            Ensure.ArgumentNotNull(workPackageClient, "workPackageClient");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            // ForContext with the runtime type tags log entries with this cmdlet as their source.
            this._log = log.ForContext(this.GetType());
            this._cmdletInvoker = cmdletInvoker;
            this._surveysClient = surveysClient;
            this._workPackageClient = workPackageClient;
            this._jsonConverter = jsonConverter;
            this._currentUser = currentUser;
        }

        #endregion

        #region Methods

        protected override async Task<Survey> ExecuteAsync(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var surveyId = parameters.SurveyId;

            var survey = await _surveysClient.GetAsync(surveyId, CancellationToken).ConfigureAwait(false);

            var workPackage = await GetWorkPackage(surveyId).ConfigureAwait(false);

            // ToList materialises the downloaded settings so the extra quota target type entry can
            // be added to them.
            var settings = (await _cmdletInvoker.DownloadSurveySettingsAsync(surveyId, CancellationToken).ConfigureAwait(false)).ToList();

            settings.Add(new SurveySettingModel { Setting = SurveySettingDefinition.QuotaTargetType, Value = survey.QuotaTargetType });

            // If the work package or its "quota" property is missing, WorkPackage stays null
            // rather than an empty string. The description check guards both a missing work
            // package and a missing property, and a present "description" is cast to string.
            // Translations and QuickCodeMD5 fall back only when the survey returns null for them.
            return new Survey
            {
                SurveyId = survey.SurveyId,
                SurveyName = survey.SurveyName,
                Settings = settings,
                WorkPackage = workPackage?["quota"]?.ToString(Formatting.None),
                WorkPackageDescription =  workPackage?["description"] != null ? (string)workPackage["description"] : "",
                Translations = survey.Translations ?? new List<SurveyTranslationModel>(),
                InterviewerId = _currentUser.InterviewerId,
                QuickCodeMD5 = survey.QuickCodeMD5 ?? "unknown",
                QuickCodeAccessUrl = survey.QuickCodeAccessUrl,
                InstructionsPdfMd5 = survey.InstructionsPdfMD5,
                InstructionsPdfAccessUrl = survey.InterviewerInstructionsPdfAccessUrl,
            };
        }

        /// <summary>
        /// Reads the whole work package body as text and parses it into a JObject. Both the
        /// response and the reader are disposed when the block ends. Nothing is caught here, so a
        /// failing request ends the whole ExecuteAsync call.
        /// </summary>
        private async Task<JObject> GetWorkPackage(string surveyId)
        {
            using (var package = await _workPackageClient.GetAsync(surveyId, CancellationToken).ConfigureAwait(false))
            using (var reader = new StreamReader(package.Stream))
            {
                var response = await reader.ReadToEndAsync().ConfigureAwait(false);
                return _jsonConverter.DeserializeObject<JObject>(response);
            }
        }

        #endregion
    }
}
