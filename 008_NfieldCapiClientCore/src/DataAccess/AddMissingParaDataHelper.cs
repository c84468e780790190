/*
 * For each interview result returned for the surveys of the current domain, stores freshly
 * computed para data through a cmdlet with three writers, merges it into the result's JSON, stamps
 * the current user's domain, optionally copies the last contact date from the address para data,
 * and saves the result. The writers and the merge share the same para data repository. The merge
 * in AddParaData reads what the cmdlet has just written, so the cmdlet must run first.
 */
using System;
using System.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.Models;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.DataAccess
{
    [Binding(typeof(IAddMissingParaDataHelper))]
    internal class AddMissingParaDataHelper : IAddMissingParaDataHelper
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISurveysRepository _surveys;
        private readonly IInterviewResultsRepository _interviewResults;
        private readonly IQuotaProvider _quotaProvider;
        private readonly ISurveyParaDataRepository _paraData;
        private readonly IClientInformation _clientInformation;
        private readonly IApplicationSettings _applicationSettings;

        public AddMissingParaDataHelper(
            ICmdletInvoker cmdletInvoker,
            ISurveysRepository surveys,
            IInterviewResultsRepository interviewResults,
            IQuotaProvider quotaProvider,
            ISurveyParaDataRepository paraData,
            IClientInformation clientInformation,
            IApplicationSettings applicationSettings)
        {
            _cmdletInvoker = cmdletInvoker;
            _surveys = surveys;
            _interviewResults = interviewResults;
            _quotaProvider = quotaProvider;
            _paraData = paraData;
            _clientInformation = clientInformation;
            _applicationSettings = applicationSettings;
        }

        public void AddMissingParaData()
        {
            // SelectMany is deferred, so each survey's results are fetched only when the loop
            // reaches that survey.
            var resultsWithoutData = _surveys.FindSurveysForDomain().SelectMany(survey => _interviewResults.FindResultsForSurvey(survey.SurveyId));
            foreach (var interviewResult in resultsWithoutData)
            {
                AddParaData(interviewResult);

                // The domain is overwritten with the current user's domain for every result,
                // whatever value it held before.
                interviewResult.DomainId = CurrentUser.Current.DomainId;

                // The address lookup needs all three ids; when any is null or empty,
                // LastContactDate keeps its stored value.
                if (!string.IsNullOrEmpty(interviewResult.AddressId) && !string.IsNullOrEmpty(interviewResult.SamplingPointId) && !string.IsNullOrEmpty(interviewResult.SurveyId))
                {
                    var paraAddressData = _cmdletInvoker.GetAddressParaData(interviewResult.AddressId, interviewResult.SamplingPointId, interviewResult.SurveyId);
                    if (paraAddressData != null)
                    {
                        var lastContactDateToken = paraAddressData["lastContactDate"];
                        // A missing token leaves the stored date unchanged. A token holding JSON
                        // null converts to a null DateTime? and clears the date.
                        if (lastContactDateToken != null)
                        {
                            interviewResult.LastContactDate = lastContactDateToken.ToObject<DateTime?>();
                        }
                    }
                }
                // The update runs even when no address data was found, so the merged para data and
                // the domain id are still persisted.
                _interviewResults.UpdateResult(interviewResult);
            }
        }

        private void AddParaData(InterviewResult interviewResult)
        {
            // A new cmdlet and new writers are built for every result. They all share the injected
            // repositories.
            var cmdlet = new StoreParaDataCmdlet(
                new IParaDataWriter[]
                {
                    new QuotaLevelsParaDataWriter(_surveys, _quotaProvider, _paraData, _interviewResults),
                    new SimpleParaDataWriter(_paraData, _surveys, _interviewResults, _applicationSettings, _cmdletInvoker),
                    new ClientInformationParaDataWriter(_clientInformation, _paraData)
                });

            var parameters = new SurveyInterviewIdParameters();
            // The anonymous object's property names, InterviewId and SurveyId, are what Initialize
            // receives.
            parameters.Initialize(new { interviewResult.InterviewId, interviewResult.SurveyId });

            cmdlet.Execute(parameters);
            // This must follow Execute, because it reads back from _paraData the entries the
            // writers just stored for this interview.
            interviewResult.UpdateParaData(_paraData);
        }
    }
}
