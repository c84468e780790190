/*
 * Extends the client Address type with the contacts linked to that address.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.ServerData
{
    public class AddressData : Address
    {
        public IEnumerable<Contact> Contacts { get; set; }
    }
}
