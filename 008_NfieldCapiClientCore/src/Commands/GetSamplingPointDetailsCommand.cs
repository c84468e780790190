/*
 * Loads one sampling point of a survey and returns it as a details view model. The quota is added,
 * serialized to JSON, as WorkPackage, along with the survey's automatic synchronization setting.
 * The lookups run in sequence with no try/catch, so exceptions from the repositories or the
 * converter propagate out of Execute instead of becoming an error result.
 */
using System;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Json;
using TordeRia.Logging;
using TordeRia.Nfield;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetSamplingPointDetails")]
    public class GetSamplingPointDetailsCommand : CommandBase<GetSamplingPointDetailsCommandParameter>
    {
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly IJsonConverter _jsonConverter;
        readonly ILogger _logger;

        public GetSamplingPointDetailsCommand(
            ISamplingPointsRepository samplingPointsRepository,
            ISurveySettingsRepository surveySettingsRepository,
            IJsonConverter jsonConverter,
            ILogger logger)
        {
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(logger, "logger");

            _samplingPointsRepository = samplingPointsRepository;
            _surveySettingsRepository = surveySettingsRepository;
            _jsonConverter = jsonConverter;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(GetSamplingPointDetailsCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            var surveyId = parameter.SurveyId;
            var samplingPointId = parameter.SamplingPointId;
            var samplingPoint = _samplingPointsRepository.FindSamplingPoint(surveyId, samplingPointId);

            _logger
                .WithCustomProperty("SurveyId", surveyId)
                .WithCustomProperty("SamplingPoint", samplingPoint.Name)
                .Debug("Getting sampleing point details");

            // The view model is built from the sampling point first. The initializer then sets
            // WorkPackage and AutomaticSynchronization, so these two values replace any the
            // constructor assigned.
            var samplingPointDetails = new SamplingPointDetailsViewModel(samplingPoint)
            {
                WorkPackage = _jsonConverter.SerializeObject(samplingPoint.Quota, true),
                AutomaticSynchronization =
                    _surveySettingsRepository.GetSurveySettings(surveyId)
                        .GetSettingValue<bool>(SurveySettingDefinition.SurveyAutomaticSynchronization)
            };

            // Success is the only outcome this method reports through onComplete; any failure
            // surfaces as an exception instead.
            onComplete.Invoke(new CommandResult<SamplingPointDetailsViewModel>(samplingPointDetails));
        }
    }
}
