/*
 * Stores the best and the last location of an interview as para data, then signs the interview
 * result through the cmdlet invoker and reports Ok. There is no try here, so an exception from
 * storing or signing reaches the caller and onComplete is not called.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using CommandParameters;
    using TordeRia;
    using TordeRia.Nfield;
    using TordeRia.Logging;
    using Repositories;
    using Serilog;
    using Serilog.Context;
    using Commands.Cmdlets;

    [CommandDefinition("ValidateLocation")]
    public class ValidateLocationCommand : CommandBase<ValidateLocationCommandParameter>
    {
        private readonly ISurveyParaDataRepository _surveyParaDataRepository;
        private readonly ILogger _log;
        private readonly ICmdletInvoker _cmdletInvoker;

        public ValidateLocationCommand(
            ISurveyParaDataRepository surveyParaDataRepository,
            ILogger log,
            ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(surveyParaDataRepository, "surveyParaDataRepository");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            
            _surveyParaDataRepository = surveyParaDataRepository;
            _cmdletInvoker = cmdletInvoker;
            _log = log.ForContext(GetType());
        }

        protected override void Execute(ValidateLocationCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            var surveyId = parameter.SurveyId;
            var interviewId = parameter.InterviewId;

            // This log entry is written before anything is stored, so it appears even when a later
            // step fails.
            _log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("InterviewId", interviewId).Verbose("Interview location validated");

            // Best and last location are stored under separate para data types for the same survey
            // and interview.
            _surveyParaDataRepository.StoreParaData(surveyId, interviewId, ParaDataType.LocationInfo, parameter.BestLocation);
            _surveyParaDataRepository.StoreParaData(surveyId, interviewId, ParaDataType.LastLocationInfo, parameter.LastLocation);

            // Signing runs only after both locations were stored without error.
            _cmdletInvoker.SignInterviewResult(surveyId, interviewId);

            _log.Debug("Updating interview location paradata successful");
            onComplete(CommandResult.Ok);
        }
    }
}
