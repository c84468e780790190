/*
 * Lists the contacts recorded for one address, identified by address, sampling point and survey
 * id, and returns them as an enumerable of ContactViewModel. The repository result is materialised
 * once, so the logged count and the returned items match. Any exception is logged and becomes a
 * ServerError result carrying the exception message.
 */
using System;
using System.Linq;

using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using Serilog;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetContactList")]
    public class GetContactListCommand : CommandBase<GetContactListCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly IContactsRepository _contactsRepository;

        public GetContactListCommand(
            ILogger logger, 
            IContactsRepository contactsRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");

            _contactsRepository = contactsRepository;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(GetContactListCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                var addressId = parameter.AddressId;
                var samplingPointId = parameter.SamplingPointId;
                var surveyId = parameter.SurveyId;

                // ToList runs the repository query inside the try block; an empty list is still
                // returned as a normal result, not as an error.
                var contacts = _contactsRepository.GetContactList(addressId, samplingPointId, surveyId).ToList();

                _logger.WithCustomProperty("ContactCount", contacts.Count).Debug("Getting contacts");

                // The generic argument is fully qualified because System.Collections.Generic is
                // not imported in this file.
                onComplete(new CommandResult<System.Collections.Generic.IEnumerable<ContactViewModel>>(contacts));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetContactListCommand exception");
                onComplete(new CommandResult(
                    new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }
    }
}
