/*
 * Lists every appointment as an address item and attaches its contacts. An item is marked as
 * resuming when a resuming interview has the same address, sampling point and survey ids. The
 * resuming interviews are fetched once and searched for each appointment, so the work grows with
 * appointments times resuming interviews.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IGetAppointmentsFunction), Behavior = BindingBehavior.Singleton)]
    public class GetAppointmentsFunction : IGetAppointmentsFunction
    {
        private readonly ILogger _logger;
        private readonly IContactsRepository _contactsRepository;
        private readonly IAddressesRepository _addressesRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;


        public GetAppointmentsFunction(
            ILogger logger,
            IAddressesRepository addressesRepository,
            IContactsRepository contactsRepository,
            IInterviewResultsRepository interviewResultsRepository
            )
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");

            _logger = logger.ForContext(GetType());
            _contactsRepository = contactsRepository;
            _addressesRepository = addressesRepository;
            _interviewResultsRepository = interviewResultsRepository;
        }

        public IEnumerable<AddressItem> Execute()
        {
            _logger.Debug("Execute GetAppointmentsFunction");
            var addressItemList = _addressesRepository.AllAppointments.Select(ap => new AddressItem(ap)).ToList();


            // Materialized once so the repository query does not run again for each address in the
            // loop.
            var resumingInterviews = _interviewResultsRepository.FindResumingInterviews().ToList();

            foreach (var address in addressItemList)
            {
                address.Contacts = _contactsRepository.GetContactList(address.AddressId, address.SamplingPointId, address.SurveyId);
                // All three ids must match. An address with the same id in another sampling point
                // or survey is not marked as resuming.
                address.IsResume = resumingInterviews.Any(i => i.AddressId == address.AddressId && i.SamplingPointId == address.SamplingPointId && i.SurveyId == address.SurveyId);
            }

            return addressItemList;
        }
    }
}
