/*
 * Stores, updates and lists the contacts of one address, found by address, sampling point and
 * survey ids in that order. StoreContact takes a createId flag, and both write methods return a
 * Contact.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IContactsRepository
    {
        Contact StoreContact(Contact contact, bool createId);
        
        Contact UpdateContact(Contact contact);
        
        IEnumerable<ContactViewModel> GetContactList(string addressId, string samplingPointId, string surveyId);
        
        IEnumerable<Contact> GetContacts(string addressId, string samplingPointId, string surveyId);
        
        Contact GetLastContactForAddress(string addressId, string samplingPointId, string surveyId);
    }
}
