/*
 * Lists a survey's sampling points as view models. The points are read from the repository,
 * counted for a debug log, mapped one by one through the view model factory, and passed to the
 * callback as a typed result. Any exception along the way is logged and reported as a ServerError
 * result carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.Factories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetSamplingPointList")]
    public class GetSamplingPointListCommand : CommandBase<GetSamplingPointListCommandParameter>
    {
        readonly ILogger _logger;
        readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly ISamplingPointViewModelFactory _samplingPointViewModelFactory;

        public GetSamplingPointListCommand(
            ILogger logger,
            ISamplingPointsRepository samplingPointsRepository,
            ISamplingPointViewModelFactory samplingPointViewModelFactory
            )
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            Ensure.ArgumentNotNull(samplingPointViewModelFactory, "samplingPointViewModelFactory");
            
            _samplingPointsRepository = samplingPointsRepository;
            _samplingPointViewModelFactory = samplingPointViewModelFactory;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(GetSamplingPointListCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                var surveyId = parameter.SurveyId;
                // ToList fixes the points once, so the count in the log and the mapping below work
                // on the same materialized list instead of querying the repository twice.
                var samplingPoints = _samplingPointsRepository.GetSamplingPoints(surveyId).ToList();
                _logger
                    .WithCustomProperty("SurveyId", surveyId)
                    .WithCustomProperty("SamplingPointCount", samplingPoints.Count())
                    .Debug("Getting sampling points");

               
                // The mapping is done eagerly with ToList, so factory exceptions are thrown inside
                // the try and become a ServerError result rather than surfacing later when the
                // caller enumerates.
                var samplingPointViewModels = samplingPoints.Select(sp =>
                {
                    var svm = _samplingPointViewModelFactory.CreateFrom(sp);
                    return svm;
                }).ToList();
                
                onComplete.Invoke(new CommandResult<IEnumerable<SamplingPointViewModel>>(samplingPointViewModels));
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "GetSamplingPointListCommand exception");
                // The failure result carries only the status, and no partial list is returned.
                onComplete.Invoke(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, exception.Message)));
            }
        }
    }
}
