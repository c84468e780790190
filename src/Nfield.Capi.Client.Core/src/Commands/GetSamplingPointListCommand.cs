/*
 * Lists a survey's sampling points, converts each one through the view model factory, and returns
 * the resulting list through the completion callback. Exceptions from the repository or the
 * factory are logged and reported as an Error status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Factories;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetSamplingPointList")]
	public class GetSamplingPointListCommand : CommandBase<GetSamplingPointListCommandParameter>
	{
		private readonly ILogger _logger;
		private readonly ISamplingPointsRepository _samplingPointsRepository;
		private readonly ISamplingPointViewModelFactory _samplingPointViewModelFactory;

		public GetSamplingPointListCommand(ILogger logger, ISamplingPointsRepository samplingPointsRepository,
		                                   ISamplingPointViewModelFactory samplingPointViewModelFactory)
		{
			Ensure.ArgumentNotNull(logger, nameof(logger));
			Ensure.ArgumentNotNull(samplingPointsRepository, nameof(samplingPointsRepository));
			Ensure.ArgumentNotNull(samplingPointViewModelFactory, nameof(samplingPointViewModelFactory));

			_samplingPointsRepository = samplingPointsRepository;
			_samplingPointViewModelFactory = samplingPointViewModelFactory;
			_logger = logger.ForContext(GetType());
		}

		protected override void Execute(GetSamplingPointListCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, nameof(parameter));
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

			try
			{
				var surveyId = parameter.SurveyId;

				// The list is materialized first so the repository is read only once and the
				// logged count matches the points converted below.
				var samplingPoints = _samplingPointsRepository.GetSamplingPoints(surveyId).ToList();

				_logger
					.WithCustomProperty("surveyId", surveyId)
					.WithCustomProperty("SamplingPointCount", samplingPoints.Count)
					.Debug("Getting sampling points");

				// ToList forces every factory call to run inside the try. A failure converting one
				// point is therefore caught, and no partial list is returned. The output order
				// follows the repository's order.
				var resultSamplingPointList = samplingPoints.Select(sp => _samplingPointViewModelFactory.CreateFrom(sp)).ToList();

				onComplete(new CommandResult<IEnumerable<SamplingPointViewModel>>(resultSamplingPointList));
			}
			catch(Exception e)
			{
				_logger.Error(e, "GetSamplingPointListCommand exception");
				onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, e.Message)));
			}
		}
	}
}
