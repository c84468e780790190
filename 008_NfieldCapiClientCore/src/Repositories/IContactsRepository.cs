/*
 * Contract for storing, updating and listing the contacts of one address, identified by its
 * address, sampling point and survey ids.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IContactsRepository
    {
        /// <summary>
        /// StoreContact takes a createId flag and, like UpdateContact, returns a Contact instead of
        /// void.
        /// </summary>
        Contact StoreContact(Contact contact, bool createId);

        Contact UpdateContact(Contact contact);

        IEnumerable<ContactViewModel> GetContactList(string addressId, string samplingPointId, string surveyId);

        IEnumerable<Contact> GetContacts(string addressId, string samplingPointId, string surveyId);

        Contact GetLastContactForAddress(string addressId, string samplingPointId, string surveyId);
    }
}
