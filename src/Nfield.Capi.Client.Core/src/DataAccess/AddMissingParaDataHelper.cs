/*
 * Fills in paradata for every interview result of each survey the surveys repository returns for
 * the domain, then saves each result back. For each result, a store-paradata cmdlet with three
 * writers stores paradata in the paradata repository. UpdateParaData then merges that stored data
 * into the result's JSON. The result also gets the current user's domain and, when address
 * paradata has one, a last contact date, before UpdateResult persists it. The constructor's
 * injected services are shared by the loop and by the writers built for each result.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Models;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using System.Linq;

namespace Nfield.Capi.Client.Core.DataAccess
{
    /// <summary>
    /// Registered against IAddMissingParaDataHelper, so callers resolve it through that interface
    /// rather than this internal type.
    /// </summary>
    [Binding(typeof(IAddMissingParaDataHelper))]
    internal class AddMissingParaDataHelper : IAddMissingParaDataHelper
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISurveysRepository _surveys;
        private readonly IInterviewResultsRepository _interviewResults;
        private readonly IQuotaProvider _quotaProvider;
        private readonly ISurveyParaDataRepository _paraData;
        private readonly IDeviceInformation _deviceInformation;
        private readonly ISettingsManager _settingsManager;
        private readonly ClientData.ICurrentUser _currentUser;

        public AddMissingParaDataHelper(
            ICmdletInvoker cmdletInvoker,
            ISurveysRepository surveys,
            IInterviewResultsRepository interviewResults,
            IQuotaProvider quotaProvider,
            ISurveyParaDataRepository paraData,
            IDeviceInformation deviceInformation,
            ISettingsManager settingsManager,
            ClientData.ICurrentUser currentUser)
        {
            // Each dependency is checked up front, so a missing one fails when the helper is built
            // rather than partway through updating results.
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(surveys, nameof(surveys));
            Ensure.ArgumentNotNull(interviewResults, nameof(interviewResults));
            Ensure.ArgumentNotNull(quotaProvider, nameof(quotaProvider));
            Ensure.ArgumentNotNull(paraData, nameof(paraData));
            Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _cmdletInvoker = cmdletInvoker;
            _surveys = surveys;
            _interviewResults = interviewResults;
            _quotaProvider = quotaProvider;
            _paraData = paraData;
            _deviceInformation = deviceInformation;
            _settingsManager = settingsManager;
            _currentUser = currentUser;
        }

        public void AddMissingParaData()
        {
            // SelectMany is deferred, so each survey's results query runs only when the loop
            // reaches that survey, while earlier results are already being updated.
            var surveyInterviews = _surveys.FindSurveysForDomain().SelectMany(survey => _interviewResults.FindResultsForSurvey(survey.SurveyId));

            foreach (var interviewResult in surveyInterviews)
            {
                // This must run before UpdateResult, because it writes the new paradata into
                // interviewResult.ParaData, which the save at the end of the loop persists.
                AddParaData(interviewResult);
                interviewResult.DomainId = _currentUser.DomainId;

                // Address paradata can only be looked up with all three ids; a result missing any
                // of them keeps its current LastContactDate.
                if (!string.IsNullOrEmpty(interviewResult.AddressId) && !string.IsNullOrEmpty(interviewResult.SamplingPointId) && !string.IsNullOrEmpty(interviewResult.SurveyId))
                {
                    var addressParaData = _cmdletInvoker.GetAddressParaData(
                            interviewResult.AddressId,
                            interviewResult.SamplingPointId,
                            interviewResult.SurveyId);

                    if (addressParaData != null)
                    {
                        // The contact date is read by property name; when the property is absent
                        // or null, LastContactDate is left as it was.
                        var propValue = addressParaData["lastContactDate"];

                        if (propValue != null)
                        {
                            // The value is converted to a nullable DateTime, so a JSON null-like
                            // value does not throw here.
                            interviewResult.LastContactDate = propValue.ToObject<System.DateTime?>();
                        }
                    }
                }

                // Every result is saved, even without address data, because DomainId and ParaData
                // have always been changed by this point.
                _interviewResults.UpdateResult(interviewResult);
            }
        }

        private void AddParaData(InterviewResult interviewResult)
        {
            // A new cmdlet is built for each interview from the shared services; it is given
            // quota-level, simple and client-information writers.
            var storeParaDataCmdlet = new StoreParaDataCmdlet(
                new IParaDataWriter[]
                {
                    new QuotaLevelsParaDataWriter(_surveys, _quotaProvider, _paraData, _interviewResults),
                    new SimpleParaDataWriter(_paraData, _surveys, _interviewResults, _settingsManager, _cmdletInvoker),
                    new ClientInformationParaDataWriter(_deviceInformation, _paraData)
                });

            // The anonymous object supplies InterviewId and SurveyId by name, so the cmdlet's
            // writers target only this one interview.
            var parameters = new CmdletParameters.SurveyInterviewIdParameters();
            parameters.Initialize(new
            {
                interviewResult.InterviewId,
                interviewResult.SurveyId
            });

            storeParaDataCmdlet.Execute(parameters);
            // Reads back what the writers stored and merges it into the result's JSON; the caller
            // then saves the result.
            interviewResult.UpdateParaData(_paraData);
        }
    }
}
