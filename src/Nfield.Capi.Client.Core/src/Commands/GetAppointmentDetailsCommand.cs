/*
 * Looks up one appointment by address, sampling point and survey id in the addresses repository
 * and returns it through the completion callback as an AppointmentViewModel result. An exception
 * from the lookup is logged and reported as an Error status instead of being thrown.
 */
using System;
using System.Linq;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetAppointmentDetails")]
	public class GetAppointmentDetailsCommand : CommandBase<GetAppointmentDetailsCommandParameter>
	{
		private readonly ILogger _logger;
		private readonly IAddressesRepository _addressesRepository;

		public GetAppointmentDetailsCommand(ILogger logger, IAddressesRepository addressesRepository)
		{	
			Ensure.ArgumentNotNull(logger, nameof(logger));
			Ensure.ArgumentNotNull(addressesRepository, nameof(addressesRepository));

			_addressesRepository = addressesRepository;
			// ForContext tags every entry written through this logger with this command's type.
			_logger = logger.ForContext(GetType());
		}

		protected override void Execute(GetAppointmentDetailsCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, nameof(parameter));
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

			try
			{
				var addressId = parameter.AddressId;
				var samplingPointId = parameter.SamplingPointId;
				var surveyId = parameter.SurveyId;
				// The three ids pass straight from the parameter without checks. The repository
				// decides what an unknown combination yields, and an exception it throws ends in
				// the catch below.
				var appointment = _addressesRepository.GetAppointmentDetails(addressId, samplingPointId, surveyId);

				_logger
					.WithCustomProperty("surveyId", surveyId)
					.WithCustomProperty("addressId", addressId)
					.WithCustomProperty("samplingPointId", samplingPointId)
					.Debug("Received appointment details for address from repository");

				onComplete(new CommandResult<AppointmentViewModel> (appointment));
			}
			catch(Exception e)
			{
				_logger.Error(e, "GetAddressCommand exception");
				// Failures still go through onComplete, with the exception message as the status
				// text, rather than escaping Execute.
				onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, e.Message)));
			}
		}
	}
}
