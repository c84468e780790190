/*
 * Contract for users: find by domain name, user name and sync URL; add, update, remove by domain
 * id; and read the last signed-in user.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IUsersRepository
    {
        User FindUser(string domainName, string userName, Uri syncUrl);

        void AddUser(User user);

        void RemoveUser(string domainId);

        User LastSignedInUser { get; }

        void UpdateUser(User user);
    }
}
