/*
 * Decides whether the location validation screen must be shown for an interview in the current
 * user's survey. The interview's LocationInfo paradata, the survey's validation flag and its
 * required accuracy are passed to the cmdlet invoker, which makes the actual decision. The survey
 * comes from the current user, while the caller supplies the interview id, so the two must belong
 * together.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;
using System.Linq;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IGetNeedLocationFunction), Behavior = BindingBehavior.Singleton)]
    public class GetNeedLocationFunction : IGetNeedLocationFunction
    {
        private readonly ILogger _logger;
        private readonly ICurrentUser _currentUser;
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ISurveyParaDataRepository _paraDataRepository;
        private readonly ICmdletInvoker _cmdletInvoker;

        public GetNeedLocationFunction(ICurrentUser currentUser, ILogger logger, ISurveyParaDataRepository paraDataRepository, ISurveySettingsRepository surveySettingsRepository, ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            Ensure.ArgumentNotNull(paraDataRepository, "paraDataRepository");
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");

            _currentUser = currentUser;
            _logger = logger.ForContext(GetType());
            _cmdletInvoker = cmdletInvoker;
            _paraDataRepository = paraDataRepository;
            _surveySettingsRepository = surveySettingsRepository;
        }

        public bool Execute(string interviewId)
        {
            _logger.Debug("ExecutingAsync GetNeedLocationFunction");
            // The survey id is always taken from the current user, never from the caller.
            return GetLocationPageNeeded(_currentUser.SurveyId, interviewId);
        }
        
        private bool GetLocationPageNeeded(string surveyId, string interviewId)
        {
            // Gives null when there is no LocationInfo entry and throws when there are several.
            // Nothing in this class catches that exception.
            var locationParaData = _paraDataRepository.GetParaData(surveyId, interviewId).SingleOrDefault(p => p.ParaDataType == "LocationInfo");
            var paraData = locationParaData != null ? locationParaData.Value : null;
            var settings = _surveySettingsRepository.GetSurveySettings(surveyId).ToList();

            var locationEnabled = settings.GetSettingValue<bool>(SurveySettingDefinition.SurveyLocationValidation);
            // The accuracy is read as an int here, while the location context function reads the
            // same setting as a double.
            var accuracy = settings.GetSettingValue<int>(SurveySettingDefinition.SurveyLocationAccuracy);

            // A missing entry reaches the invoker as a null JObject, and the invoker decides what
            // that means.
            return _cmdletInvoker.ShowLocationValidationScreen(locationEnabled, accuracy, (JObject)paraData);
        }
    }
}
