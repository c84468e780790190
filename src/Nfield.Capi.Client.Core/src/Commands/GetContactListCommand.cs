/*
 * Fetches the contacts recorded for one address within a sampling point and survey from the
 * contacts repository and returns them as an enumerable ContactViewModel result. Exceptions are
 * logged and reported through the callback as an Error status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetContactList")]
	public class GetContactListCommand : CommandBase<GetContactListCommandParameter>
	{
		private readonly ILogger _logger;
		private readonly IContactsRepository _contactsRepository;

		public GetContactListCommand(ILogger logger, IContactsRepository contactsRepository)
		{	
			Ensure.ArgumentNotNull(logger, nameof(logger));
			Ensure.ArgumentNotNull(contactsRepository, nameof(contactsRepository));

			_contactsRepository = contactsRepository;
			_logger = logger.ForContext(GetType());
		}

		protected override void Execute(GetContactListCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, nameof(parameter));
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

			try
			{
				var addressId = parameter.AddressId;
				var samplingPointId = parameter.SamplingPointId;
				var surveyId = parameter.SurveyId;
				// ToList enumerates inside the try, so errors raised while reading contacts are
				// caught, and it supplies the count for the debug log. An empty sequence from the
				// repository gives an empty result list rather than an error.
				var contactList = _contactsRepository.GetContactList(addressId, samplingPointId, surveyId).ToList();
	
				_logger
					.WithCustomProperty("ContactCount", contactList.Count)
					.Debug("Getting contacts");
				
				onComplete(new CommandResult<IEnumerable<ContactViewModel>>(contactList));
			}
			catch(Exception e)
			{
				_logger.Error(e, "GetContactListCommand exception");
				onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, e.Message)));
			}
		}
	}
}
