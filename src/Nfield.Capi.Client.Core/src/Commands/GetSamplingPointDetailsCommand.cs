/*
 * Looks up one sampling point of a survey and returns a details view model for it. The model is
 * extended with the point's quota serialized to JSON and with whether the survey's settings enable
 * automatic synchronization. Unlike the neighbouring commands it has no try/catch, so a repository
 * or serialization exception escapes Execute instead of becoming an Error result.
 */
using System;
using TordeRia;
using TordeRia.Json;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetSamplingPointDetails")]
	public class GetSamplingPointDetailsCommand : CommandBase<GetSamplingPointDetailsCommandParameter>
	{				
		private readonly ISamplingPointsRepository _samplingPointsRepository;
		private readonly ISurveySettingsRepository _surveySettingsRepository;
		private readonly IJsonConverter _jsonConverter;
		private readonly ILogger _logger;

		public GetSamplingPointDetailsCommand(ISamplingPointsRepository samplingPointsRepository,
		                                      ISurveySettingsRepository surveySettingsRepository,
											  IJsonConverter jsonConverter, ILogger logger)
		{
			Ensure.ArgumentNotNull(samplingPointsRepository, nameof(samplingPointsRepository));
			Ensure.ArgumentNotNull(surveySettingsRepository, nameof(surveySettingsRepository));
			Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));
			Ensure.ArgumentNotNull(logger, nameof(logger));

			_samplingPointsRepository = samplingPointsRepository;	
			_surveySettingsRepository = surveySettingsRepository;
			_jsonConverter = jsonConverter;			                                            
			
			_logger = logger.ForContext(GetType());
		}

		protected override void Execute(GetSamplingPointDetailsCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, nameof(parameter));
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

			var surveyId = parameter.SurveyId;
			var samplingPointId = parameter.SamplingPointId;
			// The result's Name is read straight away, so this command relies on the lookup
			// returning an existing point for the given ids.
			var samplingPoint = _samplingPointsRepository.FindSamplingPoint(surveyId, samplingPointId);

			_logger
				.WithCustomProperty("surveyId", surveyId)
				.WithCustomProperty("samplingPoint", samplingPoint.Name)
				.Debug("Getting sampling point details");

			// The quota is serialized with the converter's second argument set to true and stored
			// as the WorkPackage string. The survey settings are read from their own repository
			// using the same survey id.
			var viewModel = new SamplingPointDetailsViewModel(samplingPoint)
			{
				WorkPackage = _jsonConverter.SerializeObject(samplingPoint.Quota, true),
				AutomaticSynchronization = _surveySettingsRepository.GetSurveySettings(surveyId).IsAutoSyncEnabled()
			};

			onComplete(new CommandResult<SamplingPointDetailsViewModel>(viewModel));        
		}
	}
}
