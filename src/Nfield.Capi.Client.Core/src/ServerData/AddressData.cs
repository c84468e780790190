/*
 * Server-side address record that adds a sequence of client-side contacts to the inherited address
 * fields.
 */
namespace Nfield.Capi.Client.Core.ServerData
{
    using System.Collections.Generic;

    using Nfield.Capi.Client.Core.ClientData;

    public class AddressData : Address
    {
        public IEnumerable<Capi.Client.Core.ClientData.Contact> Contacts { get; set; }
    }
}
