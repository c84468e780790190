using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Utilities
{
    /// <summary>
    /// Sets up the signing and database encryption keys of a user, from the local vault or from
    /// the server.
    /// </summary>
    public interface IKeyManager
    {
        void InitKey(KeyType keyType, User user, string password);

        Task InitKeyFromServer(KeyType keyType, User user, string password);
    }
}
